namespace Ixviro.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.4.0")]
    public sealed class Initial : DbMigration, IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));
        
        string IMigrationMetadata.Id {
            get { return "202007021721495_Initial"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up() {
            this.CreateTable(
                "dbo.Activations",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    UniqueId = c.String(maxLength: 4000),
                    Time = c.DateTime(nullable: false),
                    Settings_Id = c.Int(),
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Settings", t => t.Settings_Id)
                .Index(t => t.Settings_Id);

            this.CreateTable(
                "dbo.GaugeDetails",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    StartTime = c.DateTime(nullable: false),
                    NozzleTemperature = c.Single(nullable: false),
                    Gauge_Id = c.Int(),
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Gauges", t => t.Gauge_Id)
                .Index(t => t.Gauge_Id);

            this.CreateTable(
                "dbo.GaugeRecords",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    UniqueId = c.String(maxLength: 4000),
                    MachineId = c.Int(nullable: false),
                    StartTime = c.DateTime(nullable: false),
                    Complated = c.Boolean(nullable: false),
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Machines", t => t.MachineId, cascadeDelete: true)
                .Index(t => t.MachineId);

            this.CreateTable(
                "dbo.Machines",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    MachineModel = c.String(maxLength: 4000),
                    UniqueId = c.String(maxLength: 4000),
                    PlantId = c.Int(nullable: false),
                    MachineImage_Id = c.Int(),
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.MachineImages", t => t.MachineImage_Id)
                .ForeignKey("dbo.Plants", t => t.PlantId, cascadeDelete: true)
                .Index(t => t.PlantId)
                .Index(t => t.MachineImage_Id);

            this.CreateTable(
                "dbo.MachineImages",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    Image = c.Binary(),
                })
                .PrimaryKey(t => t.Id);

            this.CreateTable(
                "dbo.Plants",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    Name = c.String(maxLength: 4000),
                })
                .PrimaryKey(t => t.Id);

            this.CreateTable(
                "dbo.Gauges",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    UniqueId = c.String(maxLength: 4000),
                    DryingTimer = c.Single(nullable: false),
                    NozzleFilling = c.Single(nullable: false),
                    RecordCompleted = c.Boolean(nullable: false),
                    CushionTimer = c.Double(nullable: false),
                    HopperOpeningTimer = c.Double(nullable: false),
                    HoppingClosingPosition = c.Double(nullable: false),
                    LoadingCyclesTimeout = c.Double(nullable: false),
                    MachineId = c.String(maxLength: 4000),
                    PerformanceData = c.String(maxLength: 4000),
                    IdleTimeInterval = c.Int(nullable: false),
                    SummaryReportFrequency = c.Int(nullable: false),
                    HopperTemperature = c.Single(nullable: false),
                    HotOilTemperature = c.Single(nullable: false),
                    CyclePassByBeikipTimer = c.Single(nullable: false),
                    NozzleTemperature_Max = c.Single(nullable: false),
                    NozzleTemperature_Min = c.Single(nullable: false),
                    NotificationRequestSent = c.Boolean(nullable: false),
                    HopperTemperature_Max = c.Single(nullable: false),
                    HopperTemperature_Min = c.Single(nullable: false),
                    CurrentCycleStartTime = c.Int(nullable: false),
                    DefaultRunHours = c.Int(nullable: false),
                    CycleCount = c.Int(nullable: false),
                    HoppingClosingPositionFilterValue = c.Single(nullable: false),
                    MaximumFilterValue = c.String(maxLength: 4000),
                    HotOilTemperature_Max = c.Single(nullable: false),
                })
                .PrimaryKey(t => t.Id);

            this.CreateTable(
                "dbo.Settings",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    IdleTimeInterval = c.Int(nullable: false),
                    SummaryReportFrequency = c.Single(nullable: false),
                    HangfireHostId = c.Int(nullable: false),
                    CheckForHangfireHost = c.Int(nullable: false),
                    AutoReconnectWithMqttBroker = c.Int(nullable: false),
                    AutoReconnectWithMqttBrokerTimer = c.Int(nullable: false),
                    MqttBrokerPort = c.Int(nullable: false),
                    UpdateNeeded = c.Boolean(nullable: false),
                    CustomerCompanyName = c.String(maxLength: 4000),
                    DataRetentionDays = c.Int(nullable: false),
                    PauseOnDataMismatch = c.Boolean(nullable: false),
                    MockTestRunning = c.Boolean(nullable: false),
                    MockTestInterval = c.Int(nullable: false),
                    MockTestCycles = c.Int(nullable: false),
                    AutoReportEnabled = c.Boolean(nullable: false),
                    AutoReportHour = c.Int(nullable: false),
                    AutoReportMinute = c.Int(nullable: false),
                    AutoReport = c.Single(nullable: false),
                    DefaultCycleTime = c.Single(nullable: false),
                    DefaultRunHours = c.Int(nullable: false),
                    ShiftStartHour = c.Int(nullable: false),
                    ShiftCount = c.Int(nullable: false),
                    SendEmailNotifications = c.Boolean(nullable: false),
                })
                .PrimaryKey(t => t.Id);
        }
        
        public override void Down() {
            DropForeignKey("dbo.Activations", "Settings_Id", "dbo.Settings");
            DropForeignKey("dbo.GaugeDetails", "Gauge_Id", "dbo.Gauges");
            DropForeignKey("dbo.GaugeRecords", "MachineId", "dbo.Machines");
            DropForeignKey("dbo.Machines", "PlantId", "dbo.Plants");
            DropForeignKey("dbo.Machines", "MachineImage_Id", "dbo.MachineImages");
            DropIndex("dbo.Machines", new[] { "MachineImage_Id" });
            DropIndex("dbo.Machines", new[] { "PlantId" });
            DropIndex("dbo.GaugeRecords", new[] { "MachineId" });
            DropIndex("dbo.GaugeDetails", new[] { "Gauge_Id" });
            DropIndex("dbo.Activations", new[] { "Settings_Id" });
            DropTable("dbo.Settings");
            DropTable("dbo.Gauges");
            DropTable("dbo.Plants");
            DropTable("dbo.MachineImages");
            DropTable("dbo.Machines");
            DropTable("dbo.GaugeRecords");
            DropTable("dbo.GaugeDetails");
            DropTable("dbo.Activations");
        }
    }
}
