/*
 * Stand-in for the model web API, which cannot be had here: a k-means scoring server on
 * 127.0.0.1. It reads the model's centroids (a JSON array of arrays of numbers) from a file and
 * answers POST {"data": [numbers]} on any path with {"label": "<index of the nearest centroid>",
 * "confidence": <inverse distance to that centroid over the sum of inverse distances to all>}.
 * A request that is not such an object, or holds another number of values than a centroid, gets
 * a 400.
 *
 * Usage: ModelServer <port> <centroids file>
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ModelServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ModelServer <port> <centroids file>");
                return 2;
            }

            var centroids = JsonConvert.DeserializeObject<double[][]>(File.ReadAllText(args[1]));
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{int.Parse(args[0])}/");
            listener.Start();
            Console.WriteLine($"Scoring with {centroids.Length} centroids on http://127.0.0.1:{args[0]}/");

            while (true)
            {
                var context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();

                var status = 200;
                string answer;
                try
                {
                    answer = Score(centroids, JObject.Parse(body)["data"].ToObject<double[]>()).ToString(Formatting.None);
                }
                catch (Exception)
                {
                    status = 400;
                    answer = new JObject { ["error"] = $"expected {{\"data\": [{centroids[0].Length} numbers]}}" }.ToString(Formatting.None);
                }
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {string.Join(" ", body.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries))} -> {status} {answer}");

                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static JObject Score(double[][] centroids, double[] data)
        {
            if (data == null || data.Length != centroids[0].Length)
                throw new ArgumentException("wrong number of values");

            var distances = centroids
                .Select(c => Math.Sqrt(c.Zip(data, (a, b) => (a - b) * (a - b)).Sum()))
                .ToArray();
            var nearest = Array.IndexOf(distances, distances.Min());
            var confidence = distances[nearest] == 0 ? 1.0 : 1 / distances[nearest] / distances.Sum(d => 1 / d);
            return new JObject
            {
                ["label"] = nearest.ToString(),
                ["confidence"] = confidence
            };
        }
    }
}
