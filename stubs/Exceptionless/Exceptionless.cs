// Stand-in for the Exceptionless client package (not served by any registry here): only the
// members the library calls. Submit() writes the event as one line to standard error.
namespace Exceptionless.Logging
{
    public enum LogLevel { Error }
}

namespace Exceptionless
{
    public class ExceptionlessClient
    {
        public static ExceptionlessClient Default { get; } = new ExceptionlessClient();
    }

    public class EventBuilder
    {
        private readonly string text;
        private readonly List<string> tags = new List<string>();
        private readonly List<object> data = new List<object>();

        public EventBuilder(string text) { this.text = text; }

        public EventBuilder AddTags(params string[] tags) { this.tags.AddRange(tags); return this; }

        public EventBuilder AddObject(object data) { this.data.Add(data); return this; }

        public void Submit()
        {
            Console.Error.WriteLine($"[exceptionless] {text} tags=[{string.Join(",", tags)}] data=[{string.Join(",", data)}]");
        }
    }

    public static class ExceptionlessClientExtensions
    {
        public static EventBuilder CreateLog(this ExceptionlessClient client, string source, string message, Logging.LogLevel level)
        {
            return new EventBuilder($"{level} {source}: {message}");
        }

        public static EventBuilder ToExceptionless(this Exception exception)
        {
            return new EventBuilder($"Error {exception.GetType().Name}: {exception.Message}");
        }
    }
}
