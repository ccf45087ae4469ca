using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Ixviro.ViewModels;
using Xunit;

namespace Ixviro.Tests
{
    public class AboutAndHelpTests
    {
        [Fact]
        public void ProgramAssemblyCarriesTheBuildVersion()
        {
            Assert.NotEqual(new Version(0, 0, 0, 0), typeof(MainViewModel).Assembly.GetName().Version);
        }

        [Fact]
        public void EachHelpChapterIsAnXpsDocumentBesideTheProgram()
        {
            var chapters = new HelpViewModel().HelpChapters;

            Assert.Equal(5, chapters.Count);
            foreach (var chapter in chapters)
            {
                using (var package = Package.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HelpDocs", chapter.Content.Split('\\').Last()), FileMode.Open, FileAccess.Read))
                {
                    var start = package.GetRelationshipsByType("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation").Single();
                    Assert.Equal("application/vnd.ms-package.xps-fixeddocumentsequence+xml", package.GetPart(start.TargetUri).ContentType);
                }
            }
        }
    }
}
