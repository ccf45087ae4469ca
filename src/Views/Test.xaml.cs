using System.Windows;


namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for Test.xaml
    /// </summary>
    public partial class Test : Window
    {
        public Test()
        {
            this.InitializeComponent();
        }
    }
}
