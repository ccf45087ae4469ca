/*
 * Records an exception by appending a block of lines to a monthly text file in an ErrorLogs folder
 * under Globals.BasePath, then sends it to Bugsnag. Any failure in either step is discarded, so
 * logging itself never throws to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixviro.Common;

namespace Ixviro.SoftwareLog

{
    public static class HandleException
    {
        #region Common exception handler
        /// <summary>
        /// An extension method on Exception. The file is written before the Bugsnag call, and the
        /// empty catch drops any exception thrown while starting that call.
        /// </summary>
        public static void FoundException(this Exception p_EX, string p_Class, string p_Method, bool p_ShowMessageBox = true, bool p_LogError = true)
        {
            try
            {
                WriteTextFile(p_Class, p_Method, p_EX);
                Bugsnag.Clients.WPFClient.NotifyAsync(p_EX);
            }
            catch
            {
            }
        }
        #endregion

        #region WriteTextFile
        public static void WriteTextFile(string p_Class, string p_Method, Exception p_EX)
        {
            try
            {
                List<string> l_List = new List<string>();
                l_List.Add("Error Date Time: " + DateTime.Now.ToString());
                l_List.Add("");
                l_List.Add("");
                l_List.Add("Class: " + p_Class);
                l_List.Add("Method: " + p_Method);
                l_List.Add("Error Message: " + p_EX.Message);
                // The accumulator must be cleared first, or inner messages left from an earlier
                // call on this thread would prefix this entry.
                InnerExceptionString = "";
                l_List.Add("Inner Exception: " + ExtractInnerException(p_EX));
                l_List.Add("-----------------------------------------------------------------------------------------------------");

                string l_Directory = Globals.BasePath + "\\ErrorLogs";
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(l_Directory);

                // The month is not zero-padded, so month 3 produces a name ending in "-3.txt".
                string l_FilePath_Monthly = l_Directory + "\\" + DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + ".txt";
                if (!File.Exists(l_FilePath_Monthly))
                {
                    FileStream l_FS = File.Create(l_FilePath_Monthly);
                    l_FS.Close();
                }

                File.AppendAllLines(l_FilePath_Monthly, l_List);
            }
            catch (Exception)
            {
            }
        }
        #endregion WriteTextFile

        #region InnerException
        /// <summary>
        /// Kept per thread so that threads logging at the same time do not mix their inner
        /// messages.
        /// </summary>
        [ThreadStatic]
        static string InnerExceptionString = "";
        /// <summary>
        /// Recurses down the InnerException chain and joins the messages with no separator.
        /// Example: A wrapping B wrapping C gives "BC"; the top exception's own message is logged
        /// on the line above.
        /// </summary>
        private static string ExtractInnerException(Exception p_Exception)
        {
            Exception l_InnerException = p_Exception.InnerException;

            if (l_InnerException != null)
            {
                InnerExceptionString = InnerExceptionString + l_InnerException.Message;
                ExtractInnerException(l_InnerException);
            }

            return InnerExceptionString;
        }
        #endregion
    }
}
