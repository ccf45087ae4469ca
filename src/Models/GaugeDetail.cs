/*
 * Represents one timestamped gauge reading, and each setter calls OnPropertyChanged only on a real
 * change. LimitColor has no stored value: Globals.ThresholdColor works it out from Gauge and
 * Reading on each read. So the Reading setter and the private Gauge_* handlers also announce
 * LimitColor. Equality depends on Id alone.
 */
using Ixviro.Common;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows.Media;

namespace Ixviro.Models
{
    public class GaugeDetail : BindableBase
    {
        private int _TempGaugeId;
        private int _Id;
        private DateTime _CreationTime;
        private float _Reading;
        private Gauge _Gauge;

        public GaugeDetail() { }

        /// <summary>
        /// NotMapped keeps this value out of the Entity Framework model, so it is not stored with
        /// the row.
        /// </summary>
        [NotMapped]
        public int TempGaugeId
        {
            get { return _TempGaugeId; }
            set
            {
                if (_TempGaugeId != value)
                {
                    _TempGaugeId = value;
                    OnPropertyChanged(nameof(TempGaugeId));
                }
            }
        }
        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }
        public DateTime CreationTime
        {
            get { return _CreationTime; }
            set
            {
                if (_CreationTime != value)
                {
                    _CreationTime = value;
                    OnPropertyChanged(nameof(CreationTime));
                }
            }
        }
        public float Reading
        {
            get { return _Reading; }
            set
            {
                if (_Reading != value)
                {
                    _Reading = value;
                    OnPropertyChanged(nameof(Reading));
                    // LimitColor depends on Reading but has no field of its own, so it has to be
                    // announced here for bindings to fetch the colour for the new reading.
                    OnPropertyChanged(nameof(LimitColor));
                }
            }
        }

        /// <summary>
        /// JsonIgnore and NotMapped keep the linked gauge out of both Newtonsoft.Json output and
        /// the entity mapping.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public Gauge Gauge
        {
            get { return _Gauge; }
            set
            {
                if (_Gauge != value)
                {
                    _Gauge = value;
                    OnPropertyChanged(nameof(Gauge));
                }
            }
        }
        [JsonIgnore]
        public SolidColorBrush LimitColor
        {
            get
            {
                return Globals.ThresholdColor(Gauge, Reading);
            }
        }

        private void Gauge_IsLimitEnabledChanged()
        {
            OnPropertyChanged(nameof(LimitColor));
        }
        private void Gauge_LowerLimitChanged()
        {
            OnPropertyChanged(nameof(LimitColor));
        }
        private void Gauge_UpperLimitChanged()
        {
            OnPropertyChanged(nameof(LimitColor));
        }

        public override string ToString()
        {
            return Reading.ToString();
        }
        /// <summary>
        /// Two details with the same Id are equal even if their readings or times differ, and two
        /// unsaved ones that both hold the default Id 0 also compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            GaugeDetail other = obj as GaugeDetail;
            if (other != null)
                return Id == other.Id;
            return base.Equals(obj);
        }

        public string SerializedObject()
        {
            return JsonSerializeClass.JsonSerialize(this);
        }

        /// <summary>
        /// MemberwiseClone copies the field values, so the copy refers to the same Gauge object as
        /// the original.
        /// </summary>
        public GaugeDetail ShallowCopy()
        {
            return (GaugeDetail)this.MemberwiseClone();
        }
    }
}
