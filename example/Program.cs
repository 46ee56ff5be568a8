// The library's start: makes the real classes and runs one job per call.
using Microsoft.Extensions.DependencyInjection;
using Moonlit.FzCloudPrint;
using System;
using System.Net.Http;

// FzCloudPrinter takes an IHttpClientFactory, so a bare service collection with AddHttpClient is
// built only to resolve one.
var factory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
var printer = new FzCloudPrinter(factory);
var options = new FzCloudPrinterOptions
{
    UserId = Environment.GetEnvironmentVariable("FZ_USER_ID"),
    ApiKey = Environment.GetEnvironmentVariable("FZ_API_KEY"),
};
printer.Init(options.UserId, options.ApiKey, Environment.GetEnvironmentVariable("FZ_API_BASE_URL"));

try
{
    // With no arguments the switch sees an empty command; each case also checks the argument
    // count, so a missing or extra argument reaches the usage line.
    switch (args.Length > 0 ? args[0] : "")
    {
        case "print" when args.Length == 3:
            Console.WriteLine((await printer.Print(args[1], args[2])).PrintId);
            return 0;
        case "list" when args.Length <= 3:
            // args[1] is the device and args[2] the status; an empty or absent status sends no
            // status filter.
            var tasks = await printer.TaskList(
                status: args.Length > 2 && args[2] != "" ? int.Parse(args[2]) : null,
                deviceNumber: args.Length > 1 ? args[1] : null);
            Console.WriteLine($"max_count {tasks.MaxCount}, cur_page {tasks.CurPage}, max_page {tasks.MaxPage}");
            foreach (var task in tasks.List)
            {
                Console.WriteLine($"{task.Id} {task.DeviceNumber} {task.Status} {task.CreateAt} {task.Content}");
            }
            return 0;
        case "volume" when args.Length == 3:
            Console.WriteLine((await printer.SetAudioVolume(args[1], int.Parse(args[2]))).Message);
            return 0;
        default:
            Console.Error.WriteLine("usage: print <device> <content> | list [device] [status] | volume <device> <level>");
            return 1;
    }
}
catch (MoonlitValidationException e)
{
    // Refused values and answers whose code is not "1" end here with exit code 1, the same as a
    // usage error.
    Console.Error.WriteLine(e.Message);
    return 1;
}
