using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestCaseOrderer("PenMicrophone.Tests.DeclarationOrder", "PenMicrophone.Tests")]

namespace PenMicrophone.Tests
{
    /// <summary>
    /// Runs a class's tests in the order they are written: they share the one form a process may
    /// create, which starts with no port and is then used as a person would, step by step.
    /// </summary>
    public class DeclarationOrder : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(testCase => ((IReflectionMethodInfo)testCase.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }

    /// <summary>
    /// Starts the program through its entry point, once for the run (a second form in one process
    /// trips the single-instance guard, which kills the process), in an empty temp folder and on a
    /// thread of its own. A timer on that thread closes each message box, answering No, and keeps
    /// its caption and text. Then two pen microphone stand-ins link COM3 (owner 张三) and COM12
    /// (power off) in that folder.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly List<string> Messages = new List<string>();
        public PenMicrophone Form;
        private readonly List<Process> devices = new List<Process>();
        private readonly Thread ui;

        public ProgramFixture()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            ui = new Thread(() =>
            {
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
                closer.Tick += (sender, e) => CloseMessageBoxes();
                closer.Start();
                typeof(PenMicrophone).Assembly.EntryPoint.Invoke(null, null);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Wait(() => (Form = Application.OpenForms.OfType<PenMicrophone>().FirstOrDefault()) != null && Form.Visible);
            StartDevice("COM3", "-n", "张三");
            StartDevice("COM12", "-o");
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public void OnForm(Action action)
        {
            Form.Invoke(action);
        }

        public void Click(string button)
        {
            OnForm(() => Get<Button>(button).PerformClick());
        }

        /// <summary>Calls one of the form's own private methods on its thread.</summary>
        public object Call(string method, params object[] arguments)
        {
            object result = null;
            OnForm(() => result = typeof(PenMicrophone).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, arguments));
            return result;
        }

        public T Field<T>(string name)
        {
            return (T)typeof(PenMicrophone).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        private void CloseMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => !(form is PenMicrophone) && form.DialogResult == DialogResult.None).ToList())
            {
                // Mono's message box keeps its text in this field.
                Messages.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.DialogResult = DialogResult.No;
            }
        }

        private void StartDevice(params string[] arguments)
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/penmic/penmic");
            devices.Add(Process.Start(new ProcessStartInfo(program, string.Join(" ", arguments)) { UseShellExecute = false, WorkingDirectory = Folder }));
            Wait(() => File.Exists(Path.Combine(Folder, arguments[0])));
        }

        private static void Wait(Func<bool> done)
        {
            for (int tries = 0; !done(); tries++)
            {
                if (tries == 200)
                {
                    throw new TimeoutException();
                }
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            OnForm(Form.Close);
            ui.Join(5000);
            devices.ForEach(device => device.Kill());
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Folder, true);
        }
    }
}
