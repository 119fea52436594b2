/*
 * Stand-in for the Azure Functions host, which cannot be installed here. It does the host's part
 * for Event Hub-triggered functions and no more: given a function app's assembly and an event hub
 * name, it reads events from standard input, one per line, and calls every function of the app
 * whose EventHubTrigger names that event hub, with the message and a console ILogger. A line that
 * the IoT hub stand-in recorded (it has "properties" and "body") passes its body as the message.
 * A return value marked [return: Table(...)] is printed as a row (JSON) under the table's name. A
 * function that throws is reported, and the next event goes on.
 *
 * Usage: FunctionsHost <app assembly> <event hub name> < events
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Azure.WebJobs;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FunctionsHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: FunctionsHost <app assembly> <event hub name> < events");
                return 2;
            }

            var app = Assembly.LoadFrom(args[0]);
            var functions = app.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.GetParameters().Any(p => p.GetCustomAttribute<EventHubTriggerAttribute>()?.EventHubName == args[1]))
                .ToList();
            if (functions.Count == 0)
            {
                Console.Error.WriteLine($"No function of {app.GetName().Name} listens to event hub {args[1]}.");
                return 1;
            }

            using (var loggers = LoggerFactory.Create(builder => builder.AddSimpleConsole(o => o.SingleLine = true)))
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "") continue;
                    var message = MessageOf(line);
                    foreach (var function in functions)
                        Invoke(function, message, loggers);
                }
            }
            return 0;
        }

        private static string MessageOf(string line)
        {
            try
            {
                if (JToken.Parse(line) is JObject recorded && recorded["properties"] != null && recorded["body"] != null)
                {
                    var body = recorded["body"];
                    return body.Type == JTokenType.String ? (string) body : body.ToString(Formatting.None);
                }
            }
            catch (JsonReaderException)
            {
            }
            return line;
        }

        private static void Invoke(MethodInfo function, string message, ILoggerFactory loggers)
        {
            var name = function.GetCustomAttribute<FunctionNameAttribute>()?.Name ?? function.Name;
            var fullName = $"{function.DeclaringType.FullName}.{function.Name}";
            var log = loggers.CreateLogger($"Function.{name}");
            var arguments = function.GetParameters()
                .Select(p => p.ParameterType == typeof(ILogger) ? log : (object) message)
                .ToArray();
            try
            {
                var result = function.Invoke(null, arguments);
                var table = function.ReturnParameter.GetCustomAttribute<TableAttribute>();
                if (table != null)
                    Console.WriteLine($"{table.TableName}: {JsonConvert.SerializeObject(result)}");
                Console.WriteLine($"Executed '{name}' ({fullName}): succeeded");
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine($"Executed '{name}' ({fullName}): failed: {e.InnerException?.GetType().Name}: {e.InnerException?.Message}");
            }
        }
    }
}
