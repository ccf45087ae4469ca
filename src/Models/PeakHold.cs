/*
 * Builds a new bindable list of every named PeakHoldMode value by reflection, and each read of
 * PeakHoldList repeats the whole enumeration.
 */
using Ixviro.Common;
using System;
using System.Collections.ObjectModel;

namespace Ixviro.Models
{
    public class PeakHold
    {
        public static ObservableCollection<PeakHoldMode> PeakHoldList
        {
            get
            {
                ObservableCollection<PeakHoldMode> Result = new ObservableCollection<PeakHoldMode>();
                GetEnumValues(out Result);
                return Result;
            }
        }

        static void GetEnumValues<T>(out ObservableCollection<T> target)
        {
            System.Reflection.FieldInfo[] fieldInfos;
            Type type = (typeof(T));
            target = new ObservableCollection<T>();
            // Only static public fields, which for an enum are its named members, so the instance
            // value__ field is left out.
            fieldInfos = type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            foreach (System.Reflection.FieldInfo field in fieldInfos)
                target.Add((T)Enum.Parse(type, field.Name, true));
        }
    }
}
