/*
 * Gives each test a HostSession whose output goes to an in-memory StringWriter, so Output returns
 * everything the actions printed. Run looks up the action by its assembly name and full type name,
 * then runs it with the given properties.
 */
using System;
using System.IO;
using RentaRel.CustomActionApi;

namespace RentaRel.Tests
{
    /// <summary>Runs actions the way the start program does and keeps what they printed.</summary>
    internal sealed class TestHost
    {
        private readonly StringWriter _output = new StringWriter();

        public TestHost()
        {
            Session = new HostSession(_output);
        }

        public HostSession Session { get; }

        public string Output => _output.ToString();

        public bool Run<T>(PropertyStore properties)
        {
            return Session.RunStep(HostSession.CreateAction(typeof(T).Assembly.GetName().Name, typeof(T).FullName), properties);
        }

        public static string TempFolder()
        {
            // Each call makes a new GUID-named folder under the system temp path; nothing here
            // deletes it.
            var path = Path.Combine(Path.GetTempPath(), "rentarel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
