/*
 * Represents a recording of gauge readings for one machine and moves it between the database and
 * text files under Globals.BasePath. The record row lives in the GaugeRecords table, while its
 * gauges and readings live in files. While recording, WriteGaugeDetails buffers JSON lines in a
 * shared static StringBuilder and appends them to Backup.txt at intervals. Insert then copies
 * BackupMain.txt and Backup.txt to files named after the new Id, and GetById and
 * LoadFileGaugeRecord rebuild the gauges from those files. InsertQuery instead writes the record
 * and its gauges with raw SQL.
 */
using Ixviro.Common;
using Ixviro.DataContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Ixviro.Models
{
    public class GaugeRecord : BindableBase
    {
        private int _Id;
        private string _Name;
        private ObservableCollection<Gauge> _Gauges;
        /// <summary>
        /// Every file path in this class is this folder plus a file name; the trailing backslash is
        /// added here so that names can be appended directly.
        /// </summary>
        private static string BasePath = Globals.BasePath + @"\";
        /// <summary>
        /// A static buffer shared by all instances. WriteGaugeDetails appends to it and flushes it
        /// to Backup.txt, and DeleteBackup clears it.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();
        /// <summary>
        /// The time of the last flush of sb. It starts when the class is first used, so the first
        /// timed flush can happen ten seconds after that.
        /// </summary>
        private static DateTime LastWriteTime = DateTime.Now;
        private DateTime _CreationTime;
        private bool _IsRecording;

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

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        [ForeignKey("Machine")]
        public int MachineId { get; set; }

        public Machine Machine { get; set; }

        /// <summary>
        /// NotMapped keeps the gauges out of the Entity Framework mapping. They reach storage
        /// through the text files or through InsertQuery's raw SQL.
        /// </summary>
        [NotMapped]
        public ObservableCollection<Gauge> Gauges
        {
            get { return _Gauges; }
            set
            {
                if (_Gauges != value)
                {
                    _Gauges = value;
                    OnPropertyChanged(nameof(Gauges));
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

        public bool IsRecording
        {
            get { return _IsRecording; }
            set
            {
                if (_IsRecording != value)
                {
                    _IsRecording = value;
                    OnPropertyChanged(nameof(IsRecording));
                }
            }
        }

        public GaugeRecord()
        {
            // A new record gets the current time and an empty gauge list, so Gauges is not null on
            // a freshly constructed instance.
            CreationTime = DateTime.Now;
            Gauges = new ObservableCollection<Gauge>();
        }

        /// <summary>
        /// Lets outside code raise PropertyChanged for any property of this record. This covers
        /// changes made inside Gauges, which the setters do not report.
        /// </summary>
        public void RaisePropertyChanged(string p_PropertyName)
        {
            OnPropertyChanged(p_PropertyName);
        }

        public static ObservableCollection<GaugeRecord> Get()

        {
            using (var db = new SqlServerCeContext())
            {
                // Machine and its Plant are loaded eagerly, so both are present on the returned
                // records after the context is disposed.
                var query = db.GaugeRecords.Include(x => x.Machine);
                query = query.Include("Machine.Plant");
                return query.ToList().ToObservableCollection();
            }
        }

        public static GaugeRecord GetById(GaugeRecord p_GaugeRecord)
        {
            // The caller's Machine is kept and put back on the result, because neither file path
            // restores it.
            Machine l_Machine = p_GaugeRecord.Machine;
            // Two storage forms are handled. One is a single "<Id>.txt" holding the whole record
            // as JSON. The other is the "<Id>-Main.txt" and "<Id>-Detail.txt" pair that Insert
            // writes.
            if (System.IO.File.Exists(BasePath + p_GaugeRecord.Id.ToString() + ".txt"))
            {
                var l_Temp = System.IO.File.ReadAllText(BasePath + p_GaugeRecord.Id.ToString() + ".txt");
                var l_GaugeRecord = JsonConvert.DeserializeObject<GaugeRecord>(l_Temp);

                // Each detail's Gauge reference is set here, so that it points to the Gauge
                // instance whose list holds it.
                foreach (var item in l_GaugeRecord.Gauges)
                {
                    foreach (var GaugeDetail in item.GaugeDetails)
                    {
                        GaugeDetail.Gauge = item;
                    }
                }
                l_GaugeRecord.Machine = l_Machine;
                return l_GaugeRecord;
            }
            else
            {
                var data = LoadFileGaugeRecord(p_GaugeRecord.Id.ToString() + "-Main.txt", p_GaugeRecord.Id.ToString() + "-Detail.txt");
                data.Machine = l_Machine;
                return data;
            }
        }

        public void Insert()
        {
            using (var db = new SqlServerCeContext())
            {
                int? maxId = db.Database.SqlQuery<int?>("SELECT MAX(Id) FROM GaugeRecords").FirstOrDefault();
                maxId = maxId ?? 0;
                maxId = maxId + 1;

                // The foreign key is taken from Machine, and the navigation is cleared before Add,
                // so the context does not add the machine graph as new rows. The machine is put
                // back at the end.
                MachineId = Machine.Id;
                var l_Machine = Machine;
                Machine = null;
                db.GaugeRecords.Add(this);
                db.SaveChanges();
                // After SaveChanges, Id holds the database key, which names the copied files. For
                // example, Id 12 gives "12-Main.txt" and "12-Detail.txt", which GetById later
                // reads.
                maxId = Id;
                System.IO.File.Copy(BasePath + "BackupMain.txt", BasePath + maxId.ToString() + "-Main.txt");
                System.IO.File.Copy(BasePath + "Backup.txt", BasePath + maxId.ToString() + "-Detail.txt");
                Machine = l_Machine;
            }
        }

        public void InsertQuery()
        {
            using (var db = new SqlServerCeContext())
            {
                int? maxId = db.Database.SqlQuery<int?>("SELECT MAX(Id) +1 FROM GaugeRecords").FirstOrDefault();
                // The record row is inserted with IsRecording fixed to 1, and its new key is read
                // back through the OUTPUT clause into Id. The gauge rows below use that Id as
                // GaugeRecord_Id.
                Id = db.Database.SqlQuery<int>("insert into GaugeRecords(Name,MachineId,CreationTime,IsRecording) output inserted.Id values(@p0,@p1,@p2,1)", Name ?? "", Machine.Id, CreationTime).First();
                var l_MaxGaugeCount = db.Database.SqlQuery<int?>("SELECT MAX(Id) +1 FROM Gauges").FirstOrDefault();
                // All gauges go into one multi-row INSERT. Numbers are written inline in invariant
                // culture, so decimal separators stay dots; only the gauge name is passed as a
                // parameter.
                var l_Query = "INSERT INTO Gauges ( UpperLimit,LowerLimit,IsLimitEnabled,GaugeWidth,GaugeHeight,LeftPosition,TopPosition,GaugeName,SignalStrength,BatteryLevel,Max,Min,RecordedMax,RecordedMin,ZeroErrorValue,LastReading,GaugeMode,UpperRange,LowerRange,GaugeRecord_Id) " +
                        " VALUES ";
                var l_Parameters = new List<object>();

                foreach (var item in Gauges)
                {
                    l_Query += "(" + item.UpperLimit.ToString(CultureInfo.InvariantCulture) +
                        "," + item.LowerLimit.ToString(CultureInfo.InvariantCulture) +
                        "," + Convert.ToInt32(item.IsLimitEnabled).ToString() +
                        "," + item.GaugeWidth.ToString(CultureInfo.InvariantCulture) +
                        "," + item.GaugeHeight.ToString(CultureInfo.InvariantCulture) +
                        "," + item.LeftPosition.ToString(CultureInfo.InvariantCulture) +
                        "," + item.TopPosition.ToString(CultureInfo.InvariantCulture) +
                        ",@p" + l_Parameters.Count.ToString() +
                        "," + item.SignalStrength.ToString() +
                        "," + item.BatteryLevel.ToString() +
                        "," + item.Max.ToString(CultureInfo.InvariantCulture) +
                        "," + item.Min.ToString(CultureInfo.InvariantCulture) +
                        "," + item.RecordedMax.ToString(CultureInfo.InvariantCulture) +
                        "," + item.RecordedMin.ToString(CultureInfo.InvariantCulture) +
                        "," + item.ZeroErrorValue.ToString(CultureInfo.InvariantCulture) +
                        "," + item.LastReading.ToString(CultureInfo.InvariantCulture) +
                        "," + Convert.ToInt32(item.GaugeMode).ToString() +
                        "," + item.UpperRange.ToString(CultureInfo.InvariantCulture) +
                        "," + item.LowerRange.ToString(CultureInfo.InvariantCulture) +
                        "," + Id.ToString() + "),";
                    // The name is added after its placeholder is written. So the first gauge uses
                    // @p0, which matches list index 0, the second uses @p1, and so on.
                    l_Parameters.Add(item.GaugeName ?? "");
                }
                // With no gauges the statement would end at "VALUES " with nothing after it, so it
                // is not run. The record row is already inserted by this point.
                if (!Gauges.Any()) return;
                // Removes the trailing comma after the last row tuple.
                l_Query = l_Query.Substring(0, l_Query.Length - 1);
                db.Database.ExecuteSqlCommand(l_Query, l_Parameters.ToArray());
            }
        }

        public void Update()
        {
            // A MachineId of 0 means the key was never set, so it is taken from Machine and the
            // navigation is cleared, as in Insert. This needs Machine to be set.
            if (MachineId == 0)
            {
                MachineId = Machine.Id;
                Machine = null;
            }

            using (var db = new SqlServerCeContext())
            {
                var l_GaugeRecord = db.GaugeRecords.Find(Id);
                // SetValues copies only scalar properties onto the tracked row.
                db.Entry(l_GaugeRecord).CurrentValues.SetValues(this);
                db.SaveChanges();
            }
        }

        public void Delete()
        {
            using (var db = new SqlServerCeContext())
            {
                var l_GaugeRecord = db.GaugeRecords.Find(Id);
                db.GaugeRecords.Remove(l_GaugeRecord);
                db.SaveChanges();
            }
        }

        public static void ExportDashboardLayout(string p_FilePath, DashboardConfiguration p_DashboardConfiguration)
        {
            // StreamWriter opened without append replaces any existing file content with the
            // configuration's JSON.
            using (StreamWriter writer = new StreamWriter(p_FilePath))
                writer.Write(p_DashboardConfiguration.SerializedObject());
        }

        public static DashboardConfiguration ImportDashboardLayout(string p_FilePath)
        {
            // A missing file, or any read or parse error, gives a new default
            // DashboardConfiguration instead of an exception.
            if (File.Exists(p_FilePath))
            {
                try
                {
                    string l_JsonString = File.ReadAllText(p_FilePath);
                    return JsonConvert.DeserializeObject<DashboardConfiguration>(l_JsonString);
                }
                catch (Exception ex)
                {
                    return new DashboardConfiguration();
                }
            }
            else
            {
                return new DashboardConfiguration();
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it: the call returns at the first
        /// await, and the write finishes later. Any exception during the write ends the method
        /// without reporting. p_Append set to false replaces the file; true adds to its end.
        /// </summary>
        public async void WriteToFile(string p_FileName, string p_Json, bool p_Append = false)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(BasePath + p_FileName + ".txt", p_Append))
                {
                    await sw.WriteAsync(p_Json);
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Buffers one JSON entry per call. The whole buffer is flushed to Backup.txt when more
        /// than ten seconds have passed since the last flush, or when p_ForceWrite is true. Returns
        /// false only when the file is locked; the text then stays in the buffer for the next
        /// flush.
        /// </summary>
        public static async Task<bool> WriteGaugeDetails(string p_Json, bool p_ForceWrite = false)
        {
            // AppendLine plus Environment.NewLine leaves a blank line after each entry.
            // LoadFileGaugeRecord skips lines that do not yield a GaugeDetail.
            sb.AppendLine(p_Json + Environment.NewLine);

            // The single | evaluates both sides but gives the same result as ||.
            if ((DateTime.Now - LastWriteTime).TotalSeconds > 10 | p_ForceWrite)
            {
                string filePath = BasePath + "Backup.txt";

                if (IsFileLocked(new FileInfo(filePath)))
                {
                    return false;
                }

                // The buffer is copied and cleared before the await. Lines appended while the
                // write runs therefore go into the emptied buffer and are not written twice.
                StringBuilder tempStringBuilder = new StringBuilder(sb.Length);
                tempStringBuilder.Append(sb);
                sb.Clear();
                LastWriteTime = DateTime.Now;

                using (StreamWriter sw = new StreamWriter(filePath, true))
                {
                    await sw.WriteAsync(tempStringBuilder.ToString());
                    sw.Close();
                }

                tempStringBuilder.Clear();
            }
            return true;
        }

        /// <summary>
        /// Opens the file for reading with no sharing, and treats an IOException as locked.
        /// OpenOrCreate creates a missing file, so a missing Backup.txt counts as unlocked.
        /// </summary>
        private static bool IsFileLocked(FileInfo file)
        {
            try
            {
                using (FileStream stream = file.Open(FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing, unreadable or empty file all give an empty string.
        /// </summary>
        public static string ReadFile(string p_FileName)
        {
            if (File.Exists(BasePath + p_FileName + ".txt"))
            {
                try
                {
                    return File.ReadAllText(BasePath + p_FileName + ".txt");
                }
                catch (Exception ex)
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        public static GaugeRecord LoadBackup()
        {
            // Reads the live backup pair. The true flag makes a backup whose first gauge is
            // already marked saved come back as an empty record.
            return LoadFileGaugeRecord("BackupMain.txt", "Backup.txt", true);
        }

        public static GaugeRecord LoadFileGaugeRecord(string p_MainFileName, string p_DetailFileName, bool p_IsBackup = false)
        {
            if (File.Exists(BasePath + p_MainFileName))
            {
                try
                {
                    var l_Result = new GaugeRecord();
                    // Each line of the main file is parsed as a whole gauge list and replaces the
                    // previous one, so the last line wins. An empty main file leaves the
                    // constructor's empty list.
                    var l_MainContent = File.ReadLines(BasePath + p_MainFileName);
                    foreach (var line in l_MainContent)
                    {
                        l_Result.Gauges = JsonConvert.DeserializeObject<ObservableCollection<Gauge>>(line);
                    }

                    if (p_IsBackup)
                    {
                        if (l_Result.Gauges.Any())
                        {
                            // Only the first gauge's IsSaved flag is checked. When it is set, the
                            // backup is treated as already stored and an empty record is returned.
                            if (l_Result.Gauges.FirstOrDefault().IsSaved)
                            {
                                return new GaugeRecord();
                            }
                        }
                    }

                    var l_DetailContent = File.ReadLines(BasePath + p_DetailFileName);
                    foreach (var line in l_DetailContent)
                    {
                        GaugeDetail l_GaugeDetail = null;
                        // Each detail line is parsed on its own, so a malformed or blank line is
                        // skipped without stopping the load.
                        try
                        {
                            l_GaugeDetail = JsonConvert.DeserializeObject<GaugeDetail>(line);
                        }
                        catch
                        {

                        }
                        if (l_GaugeDetail != null)
                        {
                            // Details are matched to gauges by TempGaugeId. A detail with no
                            // matching gauge is dropped.
                            var l_Gauge = l_Result.Gauges.FirstOrDefault(x => x.TempGaugeId == l_GaugeDetail.TempGaugeId);
                            if (l_Gauge != null)
                            {
                                l_Gauge.GaugeDetails.Add(l_GaugeDetail);
                            }
                        }
                    }
                    return l_Result;
                }
                catch (Exception ex)
                {
                    // Any other failure returns an empty record rather than partial data.
                    return new GaugeRecord();
                }
            }
            else
            {
                return new GaugeRecord();
            }
        }

        public static void DeleteBackup()
        {
            // Both backup files are truncated through WriteToFile with append set to false. The
            // pending buffer is also cleared, so old lines do not reach the next flush.
            new GaugeRecord().WriteToFile("Backup", string.Empty, false);
            new GaugeRecord().WriteToFile("BackupMain", string.Empty, false);
            sb.Clear();
        }

        public string ValidateGaugeRecord()
        {
            string l_Message = "";
            using (var db = new SqlServerCeContext())
            {
                var data = db.GaugeRecords;
                // Another record of the same machine with the same trimmed name counts as a
                // duplicate. The record's own row is excluded by Id, so new and saved records
                // share one check.
                var l_SameNameRecords = data.Where(x => x.Id != Id && x.Machine.Id == MachineId && x.Name.Trim() == Name.Trim()).ToList();
                var l_Count = l_SameNameRecords.Count();
                {
                    if (l_Count > 0)
                        l_Message += "Record already exists with this name";
                }
            }
            return l_Message;
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            var l_Temp = obj as GaugeRecord;
            // Records are equal when their Ids match, whatever their names or gauges.
            if (l_Temp != null)
                return this.Id == l_Temp.Id;
            return base.Equals(obj);
        }

        public string SerializedObject()
        {
            // Gives the JSON text of this record from the shared serializer helper.
            return JsonSerializeClass.JsonSerialize(this);
        }

        public GaugeRecord DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone<GaugeRecord>(this);
        }
    }

    public class BulkInsertRow
    {
        /// <summary>
        /// Maps column names to values for a single row.
        /// </summary>
        public Dictionary<string, object> BulkInsertColumns { get; set; }
    }
}
