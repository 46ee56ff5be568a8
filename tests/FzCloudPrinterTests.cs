/*
 * Unit tests for FzCloudPrinter that need no network. A private handler also serves as the
 * IHttpClientFactory, so every client the printer makes sends its request to that handler. The
 * handler records the URL, decodes the form body and replies with the JSON held in Answer. Each
 * test sets Answer where it matters, calls one printer method, then checks the posted path and
 * fields and how the reply becomes a result or an exception. xUnit makes a new class instance for
 * each test, so the handler and its recorded URLs start empty every time.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Moonlit.FzCloudPrint.Tests
{
    public class FzCloudPrinterTests
    {
        /// <summary>
        /// Records each request's URL and form fields, and answers with the JSON the test gives.
        /// </summary>
        private class RecordingHandler : HttpMessageHandler, IHttpClientFactory
        {
            /// <summary>
            /// The default reply has code "1", so tests that ignore the reply still get a
            /// successful call.
            /// </summary>
            public string Answer { get; set; } = "{\"code\":\"1\",\"message\":\"ok\"}";
            public List<string> Urls { get; } = new List<string>();
            /// <summary>
            /// Replaced on every send, so it holds only the last request's fields, while Urls keeps
            /// all of them.
            /// </summary>
            public Dictionary<string, string> Form { get; private set; }

            public HttpClient CreateClient(string name)
            {
                // Passing false keeps the client from disposing the shared handler, so the handler
                // and its records outlive any client the printer disposes.
                return new HttpClient(this, false);
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Urls.Add(request.RequestUri.ToString());
                Form = new Dictionary<string, string>();
                // Pairs are split at raw '&' and '=' before URL-decoding; a pair without '=' makes
                // parts[1] throw, and Add throws on a repeated key.
                foreach (var pair in (await request.Content.ReadAsStringAsync()).Split('&'))
                {
                    var parts = pair.Split('=');
                    Form.Add(WebUtility.UrlDecode(parts[0]), WebUtility.UrlDecode(parts[1]));
                }
                return new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(Answer, Encoding.UTF8, "application/json")
                };
            }
        }

        private readonly RecordingHandler _handler = new RecordingHandler();
        private readonly FzCloudPrinter _printer;

        public FzCloudPrinterTests()
        {
            _printer = new FzCloudPrinter(_handler);
            // Init gets only the user id and key, so the tests check just the path at the URL's
            // end.
            _printer.Init("u1", "k1");
        }

        [Fact]
        public async Task Print_PostsSignedTaskAndReturnsPrintId()
        {
            _handler.Answer = "{\"code\":\"1\",\"message\":\"ok\",\"print_id\":\"42\"}";

            var result = await _printer.Print("D1", "hello");

            // Assert.Single returns the only URL, so this also proves exactly one request was
            // sent.
            Assert.EndsWith("/task/add", Assert.Single(_handler.Urls));
            // Dictionary equality compares key-value pairs in any order, so no extra field may
            // have been posted.
            Assert.Equal(new Dictionary<string, string>
            {
                ["user_id"] = "u1",
                ["device_number"] = "D1",
                ["content"] = "hello",
                // printf 'content=hello&device_number=D1&user_id=u1&apikey=k1' | md5sum
                ["sign"] = "fb1c9f4d1c2da5d1279ae020f9a0a00f",
            }, _handler.Form);
            Assert.Equal("42", result.PrintId);
        }

        [Fact]
        public async Task TaskList_PostsEveryFilterAndReturnsCountsAndTasks()
        {
            _handler.Answer = "{\"code\":\"1\",\"message\":\"ok\",\"max_page\":3,\"max_count\":7,\"cur_page\":2,\"cur_count\":1,"
                + "\"list\":[{\"id\":5,\"device_number\":\"D1\",\"content\":\"hello\",\"create_at\":1700000000,\"print_at\":0,\"status\":4}]}";

            // Only page and limit are given, yet all filters are still posted, as empty strings.
            var result = await _printer.TaskList(page: 2, limit: 3);

            Assert.EndsWith("/task/lists", Assert.Single(_handler.Urls));
            // Sorting the keys lets a fixed alphabetical array check the exact set of nine posted
            // fields.
            Assert.Equal(new[] { "create_at_range", "device_number", "limit", "page", "print_at_range", "print_id", "sign", "status", "user_id" },
                new SortedSet<string>(_handler.Form.Keys));
            Assert.Equal("", _handler.Form["device_number"]);
            Assert.Equal("", _handler.Form["print_id"]);
            Assert.Equal("", _handler.Form["status"]);
            Assert.Equal("", _handler.Form["create_at_range"]);
            Assert.Equal("", _handler.Form["print_at_range"]);
            Assert.Equal("3", _handler.Form["limit"]);
            Assert.Equal("2", _handler.Form["page"]);
            // The reply's max_page 3, max_count 7, cur_page 2 and cur_count 1 must land in these
            // four properties in that order.
            Assert.Equal(new[] { 3, 7, 2, 1 }, new[] { result.MaxPage, result.MaxCount, result.CurPage, result.CurCount });
            var task = Assert.Single(result.List);
            Assert.Equal(5, task.Id);
            Assert.Equal("D1", task.DeviceNumber);
            Assert.Equal("hello", task.Content);
            Assert.Equal(1700000000, task.CreateAt);
            // The numeric status 4 in the reply maps to PrintStatus.Sent.
            Assert.Equal(PrintStatus.Sent, task.Status);
        }

        [Fact]
        public async Task TaskList_RangeWithOnlyAnEndStartsADayEarlierAndBothAreJoined()
        {
            // Only an end is given for creation, so its begin is one day earlier: 2024-01-02
            // 08:00:00 gives 2024-01-01 08:00:00, and the two are joined with '~'.
            await _printer.TaskList(createdAtEnd: new DateTime(2024, 1, 2, 8, 0, 0),
                printAtBegin: new DateTime(2024, 3, 1, 9, 30, 0), printAtEndAt: new DateTime(2024, 3, 5, 18, 0, 5));

            Assert.Equal("2024-01-01 08:00:00~2024-01-02 08:00:00", _handler.Form["create_at_range"]);
            Assert.Equal("2024-03-01 09:30:00~2024-03-05 18:00:05", _handler.Form["print_at_range"]);
        }

        [Fact]
        public async Task SetAudioVolume_PostsLevelAndRefusesOthersBeforeAnyRequest()
        {
            await _printer.SetAudioVolume("D1", 2);

            Assert.EndsWith("/device/setAudioVolume", Assert.Single(_handler.Urls));
            Assert.Equal("2", _handler.Form["audio_volume"]);
            // Level 2 was accepted, while 0 and 4 are refused with MoonlitValidationException.
            await Assert.ThrowsAsync<MoonlitValidationException>(() => _printer.SetAudioVolume("D1", 0));
            await Assert.ThrowsAsync<MoonlitValidationException>(() => _printer.SetAudioVolume("D1", 4));
            // Still one URL, so the refused levels were rejected before any request was sent.
            Assert.Single(_handler.Urls);
        }

        [Fact]
        public async Task AnswerWithCodeOtherThanOne_ThrowsWithTheServiceMessage()
        {
            _handler.Answer = "{\"code\":\"0\",\"message\":\"sign error\"}";

            var error = await Assert.ThrowsAsync<MoonlitValidationException>(() => _printer.Print("D1", "hello"));

            // The exception carries the service's own message text, not a message of the
            // library's.
            Assert.Equal("sign error", error.Message);
        }
    }
}
