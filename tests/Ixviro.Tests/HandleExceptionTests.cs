/*
 * Checks that FoundException appends an entry to the monthly error log for each call. It checks
 * the exact line layout of each entry and that entries appear in call order. ErrorLog rolls the
 * file back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Ixviro.SoftwareLog;
using Xunit;

namespace Ixviro.Tests
{
    [Collection("BasePath")]
    public class HandleExceptionTests
    {
        [Fact]
        public void FoundExceptionAppendsEachErrorWithItsInnerMessagesToTheMonthlyLog()
        {
            using (var log = new ErrorLog())
            {
                new InvalidOperationException("outer", new IOException("middle ", new TimeoutException("inner"))).FoundException("Ixviro.ViewModels.MainViewModel", "ExecuteRecordCommand");
                new Exception("second").FoundException("Windows_BLE.BLEManager", "SetupComPort", false, false);

                var lines = log.NewLines().ToList();
                // An entry is eight lines: the timestamp, two blanks, class, method, message,
                // inner messages and a separator. The message line sits five lines after the first
                // line.
                string[] Entry(string message) => lines.Skip(lines.IndexOf("Error Message: " + message) - 5).Take(8).ToArray();
                var first = Entry("outer");
                var second = Entry("second");
                Assert.StartsWith("Error Date Time: ", first[0]);
                // "middle " and "inner" become "middle inner" with one space, the trailing space
                // of the middle message. So inner messages are joined with nothing in between.
                Assert.Equal(new[] { "", "", "Class: Ixviro.ViewModels.MainViewModel", "Method: ExecuteRecordCommand", "Error Message: outer", "Inner Exception: middle inner", new string('-', 101) }, first.Skip(1));
                // With no inner exception, the line stops after "Inner Exception: ". An entry is
                // still written when both trailing flags are false.
                Assert.Equal(new[] { "Class: Windows_BLE.BLEManager", "Method: SetupComPort", "Error Message: second", "Inner Exception: " }, second.Skip(3).Take(4));
                Assert.True(lines.IndexOf(first[3]) < lines.IndexOf(second[3]));
            }
        }
    }
}
