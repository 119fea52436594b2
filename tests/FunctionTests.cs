/*
 * Runs the function entry points directly on one JSON event and checks the row each returns or the
 * text it logs. Functions that call a model get a local ModelListener through environment
 * variables. Each test then takes the body the function posted from the listener's queue and
 * compares it with the event's data. The error test checks that an HTTP error status and an
 * unreachable endpoint each end the call with a WebException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AzureFunctionsApp;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // The functions read their model URL from the process environment, so these run one at a time.
    public class FunctionTests
    {
        /// <summary>
        /// Rows are expected to hold this data array re-serialized with a space after each comma,
        /// as "[1.5, -2, 0.25]", not as the input text.
        /// </summary>
        private const string Event = "{\"timestamp\":\"2026-12-18T09:30:00Z\",\"origin\":\"r2\",\"body\":{\"tag\":\"reduced-data\",\"data\":[1.5,-2,0.25]}}";

        /// <summary>
        /// Keeps every formatted message so a test can assert on the exact log text; IsEnabled
        /// returns true, so no level is filtered out.
        /// </summary>
        private class ListLogger : ILogger
        {
            public List<string> Lines { get; } = new List<string>();

            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                Lines.Add(formatter(state, exception));
            }
        }

        [Fact]
        public void SaveFullDataMakesARowOfTheEventsFields()
        {
            var row = SaveFullData.Run(Event, NullLogger.Instance);

            Assert.Equal("r2", row.Origin);
            Assert.Equal(new DateTimeOffset(2026, 12, 18, 9, 30, 0, TimeSpan.Zero), row.Timestamp);
            Assert.Equal("[1.5, -2, 0.25]", row.FullMoments);
        }

        [Fact]
        public void EvaluateModelsStoreTheModelsAnswer()
        {
            using (var model = new ModelListener(200, "{\"label\": \"2\", \"confidence\": 0.75}"))
            {
                Environment.SetEnvironmentVariable("MODEL_WEBAPI_URL", model.Url);
                Environment.SetEnvironmentVariable("GMM_MODEL_WEBAPI_URL", model.Url);

                // Both functions share one listener, and each run posts one request, so the Take
                // on the next lines gets that run's body; Take blocks until a request has arrived.
                foreach (var run in new Func<string, ILogger, EvaluatedDataRecord>[] { AzureFunctionsApp.EvaluateModel.Run, EvaluateGmmModel.Run })
                {
                    var row = run(Event, NullLogger.Instance);
                    // The posted body must carry the event's data array under "data", read back as
                    // doubles.
                    Assert.Equal(new[] { 1.5, -2, 0.25 }, JObject.Parse(model.Requests.Take())["data"].ToObject<double[]>());
                    Assert.Equal("2", row.Label);
                    Assert.Equal(0.75, row.Confidence);
                    Assert.Equal("r2", row.Origin);
                    Assert.Equal("[1.5, -2, 0.25]", row.ReducedMoments);
                }
            }
        }

        [Fact]
        public void EarlierAppLogsTheModelsAnswer()
        {
            using (var model = new ModelListener(200, "{\"label\": \"1\", \"confidence\": 0.5}"))
            {
                // Only MODEL_WEBAPI_URL is set here; both calls below reach the listener through
                // it.
                Environment.SetEnvironmentVariable("MODEL_WEBAPI_URL", model.Url);

                var log = new ListLogger();
                RobotModelEvaluation.EvaluateModel.Run(Event, log);
                Assert.Equal(new[] { 1.5, -2, 0.25 }, JObject.Parse(model.Requests.Take())["data"].ToObject<double[]>());
                // The answer's label and confidence are expected inside a sentence, not as the raw
                // JSON.
                Assert.Contains("Got response: Data seems to be 1 with confidence 0.5", log.Lines);

                log = new ListLogger();
                // The event's data element is a string that is itself JSON; it must be posted
                // verbatim, and the raw answer body is logged unchanged.
                EvaluateModel.EvaluateRawData.Run("{\"body\":{\"data\":[\"{\\\"data\\\": [7]}\"]}}", log);
                Assert.Equal("{\"data\": [7]}", model.Requests.Take());
                Assert.Contains("Got response: {\"label\": \"1\", \"confidence\": 0.5}", log.Lines);
            }
        }

        [Fact]
        public void ModelErrorsFailTheFunction()
        {
            using (var model = new ModelListener(400, "{}"))
            {
                Environment.SetEnvironmentVariable("MODEL_WEBAPI_URL", model.Url);
                var error = Assert.Throws<WebException>(() => AzureFunctionsApp.EvaluateModel.Run(Event, NullLogger.Instance));
                // An HTTP error status still carries a response, so the status code can be read
                // from the exception.
                Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse) error.Response).StatusCode);
            }
            // Nothing is expected to listen on port 1 of loopback, so this call fails before any
            // response exists; only the exception type is checked.
            Environment.SetEnvironmentVariable("MODEL_WEBAPI_URL", "http://127.0.0.1:1/score");
            Assert.Throws<WebException>(() => AzureFunctionsApp.EvaluateModel.Run(Event, NullLogger.Instance));
        }
    }
}
