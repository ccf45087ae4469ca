using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;



using Ixviro.Models;
using Ixviro.Common;
using System.Windows.Threading;
using System.Windows.Interop;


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
