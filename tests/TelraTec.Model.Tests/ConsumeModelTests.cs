/*
 * Tests failure prediction with a small logistic regression model trained on asset age alone, with
 * seed 1 so results repeat. The model is saved to a unique temporary zip. Predict is tested by
 * copying that zip to the fixed model file name in the application folder. BulkPredict is tested
 * by passing the zip path directly, and it also scores each asset ten years older.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ML;
using Xunit;

namespace TelraTec.Model.Tests
{
    public class ConsumeModelTests
    {
        /// <summary>
        /// The label is true only above 40, so an age of exactly 40 counts as not failed.
        /// </summary>
        static ModelInput Asset(string id, string assetId, float age) =>
            new ModelInput { ID = id, AssetId = assetId, AssetAge = age, Label = age > 40 };

        /// <summary>Trains a failure model on the age alone (assets fail past 40 years) and saves it.</summary>
        static string TrainModel()
        {
            var context = new MLContext(seed: 1);
            // The values of i%80 run from 0 to 79, so the 200 rows cover ages 1 to 80, with ages 1
            // to 40 appearing three times.
            var data = context.Data.LoadFromEnumerable(Enumerable.Range(0, 200).Select(i => Asset("R" + i, "T" + i, 1 + i % 80)));
            var model = context.Transforms.Concatenate("Features", nameof(ModelInput.AssetAge))
                .Append(context.BinaryClassification.Trainers.LbfgsLogisticRegression())
                .Fit(data);
            var file = Path.Combine(Path.GetTempPath(), "telratec-" + Guid.NewGuid().ToString("N") + ".zip");
            context.Model.Save(model, data.Schema, file);
            return file;
        }

        [Fact]
        public void Predict_ScoresARowWithTheModelBesideTheApplication()
        {
            // Predict loads the model from this fixed name in the application folder. The trained
            // model is copied there and deleted afterwards.
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FailPredictMLModel.zip");
            File.Copy(TrainModel(), file, true);
            try { Assert.True(ConsumeModel.Predict(Asset("1", "A", 70)).Prediction); }
            finally { File.Delete(file); }
        }

        [Fact]
        public void BulkPredict_ScoresTheFirstRowOfEachAssetAtItsAgeAndTheNextTenYears()
        {
            // Asset A has two rows. Only its first row (ID 2, age 36) should be scored, and row 3
            // should be ignored.
            var inputs = new List<ModelInput> { Asset("1", "B", 20), Asset("2", "A", 36), Asset("3", "A", 70) };

            var results = ConsumeModel.BulkPredict(inputs, TrainModel());

            // The results come back one per asset, ordered by AssetId, so A comes before B.
            Assert.Equal(new[] { "A", "B" }, results.Select(r => r.AssetId));
            var a = results[0];
            Assert.Equal("2", a.ID);
            Assert.Equal(36, a.AssetAge);
            // At 36 the asset is below the 40-year boundary, but ten years later, at 46, it is
            // above it. So only Prediction10 is true, with the higher score.
            Assert.False(a.Prediction);
            Assert.True(a.Prediction10);
            Assert.True(a.Score10 > a.Score);
            // Asset B at 20 is only 30 after ten years, so it is still predicted not to fail.
            Assert.False(results[1].Prediction10);
        }
    }
}
