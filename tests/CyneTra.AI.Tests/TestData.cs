using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CyneTra.AI.Tests
{
    /// <summary>Writes the CSV files the ML tool reads into a fresh model folder.</summary>
    static class TestData
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "cynetra-ai-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static void Write(string folder, string file, string header, int count, Func<int, string> row)
        {
            var sb = new StringBuilder().AppendLine(header);
            for (int i = 0; i < count; i++) sb.AppendLine(row(i));
            File.WriteAllText(Path.Combine(folder, file), sb.ToString());
        }

        static string F(double v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Failure rows: an asset fails once it is older than 40 years; the other features are
        /// unrelated to the age. The material (Feature21) has three categories and the soil
        /// (Feature22) two; the other text features are empty, as the asset side leaves unused ones.
        /// </summary>
        public static string FailureRow(int i, string id, string assetId, int age) =>
            $"{id},{assetId},{1950 + (i * 7) % 70},{(age > 40 ? "true" : "false")},{age},"
            + string.Join(",", Enumerable.Range(1, 20).Select(k => F((i * k) % 7)))
            + $",{new[] { "PVC", "DI", "CI" }[i % 3]},{(i / 3 % 2 == 0 ? "Clay" : "Sand")}"
            + new string(',', 18);

        static readonly string FailureHeader = "ID,AssetId,InstallYear,Label,AssetAge,"
            + string.Join(",", Enumerable.Range(1, 40).Select(k => "Feature" + k));

        public static void FailureTraining(string folder)
        {
            Write(folder, "model.csv", FailureHeader, 120, i => FailureRow(i, "R" + i, "A" + i, 1 + (i * 37) % 80));
            Write(folder, "testing.csv", FailureHeader, 60, i => FailureRow(i, "T" + i, "B" + i, 1 + (i * 13) % 80));
        }

        public static void FailurePrediction(string folder, params (string Asset, int Age)[] rows) =>
            Write(folder, "prediction.csv", FailureHeader, rows.Length, i => FailureRow(i, "P" + i, rows[i].Asset, rows[i].Age));

        /// <summary>Demand rows: demand grows with temperature and hour, and is higher for commercial land use.</summary>
        public static float Demand(int i) => 100 + 80 * (i % 10) / 10f + 3 * (i % 24) + (i % 2 == 1 ? 50 : 0);

        static string DemandRow(int i) =>
            $"{i},M{i % 20},2020-01-{i % 28 + 1:00},{i % 4 + 1},0,{i % 12 + 1},{i % 24},0,{i % 7},{(i % 7 < 5 ? 1 : 0)},1,"
            + $"{F((i % 10) / 10.0)},{F((i % 10) / 10.0)},0.5,0.2,{(i % 2 == 0 ? "RES" : "COM")},{1000 + i % 50},1,X,{F(Demand(i))}";

        const string DemandHeader = "instant,AssetID,dteday,season,yr,mnth,hr,holiday,weekday,workingday,weathersit,temp,atemp,hum,windspeed,landuse,population,custom1,custom2,Label";

        public static void DemandTraining(string folder)
        {
            Write(folder, "demand_forecast_model.csv", DemandHeader, 400, DemandRow);
            Write(folder, "demand_forecast_testing.csv", DemandHeader, 100, i => DemandRow(i + 400));
        }

        public static void DemandPrediction(string folder, params int[] rows) =>
            Write(folder, "demand_forecast_prediction.csv", DemandHeader, rows.Length, i => DemandRow(rows[i]));

        public static readonly DateTime Start = new DateTime(2021, 1, 1);

        /// <summary>A 30-step seasonal meter series with a little noise and one spike.</summary>
        public static void AnomalySeries(string folder, int spikeAt)
        {
            var noise = new Random(1);
            Write(folder, "anomaly_detection_model.csv", "name,time,ConsumptionDiffNormalized", 200, i =>
                $"Meter1,{Start.AddHours(i):yyyy-MM-dd HH:mm:ss},{F(5 + Math.Sin(2 * Math.PI * i / 30) + 0.1 * (noise.NextDouble() - 0.5) + (i == spikeAt ? 4 : 0))}");
        }

        /// <summary>A straight trend: 10 + 0.5 t.</summary>
        public static void TrendSeries(string folder, int count) =>
            Write(folder, "timeseries_forecast_model.csv", "Datetime,TSValue", count, i =>
                $"{Start.AddDays(i):yyyy-MM-dd HH:mm:ss},{F(10 + 0.5 * i)}");
    }
}
