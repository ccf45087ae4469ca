/*
 * Test helpers. MainViewModel builds a view model without its constructor and registers it in
 * Globals. Set and Call reach private members by reflection. ErrorLog snapshots the current
 * monthly error-log file when created and puts it back on dispose, so tests can read only the
 * lines they added.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Ixviro.Common;
using Ixviro.Models;
using Ixviro.ViewModels;

namespace Ixviro.Tests
{
    internal static class ViewModelSupport
    {
        /// <summary>
        /// Only _Settings is set, and every other field is null or zero. Globals.MainViewModel is
        /// static, so the most recent call decides which instance the code under test sees.
        /// </summary>
        public static MainViewModel MainViewModel(Settings settings)
        {
            var viewModel = (MainViewModel)FormatterServices.GetUninitializedObject(typeof(MainViewModel));
            Set(viewModel, "_Settings", settings);
            Globals.MainViewModel = viewModel;
            return viewModel;
        }

        public static void Set(object target, string member, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // The loop walks up through base types because GetField and GetProperty with NonPublic
            // do not return private members declared on a base type. At each level a field wins
            // over a property of the same name, and the most derived match is used.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(member, flags);
                var property = field == null ? type.GetProperty(member, flags) : null;
                if (field != null) { field.SetValue(target, value); return; }
                if (property != null) { property.SetValue(target, value); return; }
            }
            throw new MissingMemberException(target.GetType().Name, member);
        }

        public static object Call(object target, string method, params object[] args)
        {
            // The method must be a non-public instance method declared on the target's own type
            // with a single overload. A public or inherited private method is not found by this
            // lookup.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }
    }

    internal sealed class ErrorLog : IDisposable
    {
        private readonly string directory = Globals.BasePath + "\\ErrorLogs";
        private readonly string file;
        private readonly bool directoryExisted;
        private readonly string[] before;

        public ErrorLog()
        {
            // The file is named year-month.txt with the month unpadded, such as 3 rather than 03.
            file = directory + "\\" + DateTime.Now.Year + "-" + DateTime.Now.Month + ".txt";
            directoryExisted = Directory.Exists(directory);
            // before stays null when the file does not exist yet. In that case Dispose deletes the
            // file instead of restoring it.
            before = File.Exists(file) ? File.ReadAllLines(file) : null;
        }

        public string[] NewLines()
        {
            // Lines are assumed to be only appended. The count taken at construction is skipped,
            // and what remains is the new lines.
            return File.ReadAllLines(file).Skip(before?.Length ?? 0).ToArray();
        }

        public void Dispose()
        {
            // The loop makes up to five attempts, 50 ms apart, in case the file is still held
            // open. On the fifth attempt the filter is false, so that IOException propagates.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    if (before != null) File.WriteAllLines(file, before);
                    else File.Delete(file);
                    break;
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(50);
                }
            }
            // The directory is removed only if it was absent at construction. Directory.Delete
            // without recursion throws if other files remain in it.
            if (!directoryExisted && Directory.Exists(directory)) Directory.Delete(directory);
        }
    }
}
