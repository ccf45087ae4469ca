/*
 * Lists every GaugeSourceEnum member in a newly built observable collection on each read, by
 * parsing each of the enum's field names back to its value.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Ixviro.Models
{
    public static class GaugeSource
    {
        public static ObservableCollection<GaugeSourceEnum> GaugeSourceList
        {
            get
            {
                var target = new ObservableCollection<GaugeSourceEnum>();
                GetEnumValues<GaugeSourceEnum>(ref target);
                return target;
            }
        }
        private static void GetEnumValues<T>(ref ObservableCollection<T> target)
        {
            Type t = typeof(T);
            // Enum members are public static fields, so this skips the instance field that holds
            // an enum's underlying value.
            FieldInfo[] fs = t.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (FieldInfo f in fs)
                target.Add((T)Enum.Parse(t, f.Name, true));
        }
    }
}
