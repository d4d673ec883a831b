/*
 * Tests the terminal form against a pseudo-terminal pair made by socat. The form's port opens one
 * end, and the tests read and write the other end to play the device. Each test gets its own temp
 * directory and socat process, which Dispose removes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using APISerialPort;
using LDx_Programmer;
using Xunit;

public class TerminalFormTests : IDisposable
{
    string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    Process socat;
    FileStream dev;
    SerialPort port;

    public TerminalFormTests()
    {
        Directory.CreateDirectory(dir);
        socat = Process.Start("socat", string.Format("pty,raw,echo=0,link={0}/port pty,raw,echo=0,link={0}/dev", dir));
        // socat creates the links asynchronously, so this waits up to 50 × 100 ms = 5 s for them
        // to appear.
        for (int i = 0; i < 50 && !File.Exists(dir + "/dev"); i++) System.Threading.Thread.Sleep(100);
        dev = new FileStream(dir + "/dev", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        port = new SerialPort(dir + "/port");
    }

    public void Dispose()
    {
        socat.Kill();
        Directory.Delete(dir, true);
    }

    void Send(string s)
    {
        // For ASCII, s.Length equals the byte count.
        dev.Write(Encoding.ASCII.GetBytes(s), 0, s.Length);
        dev.Flush();
    }

    /// <summary>
    /// Pumps messages for up to 300 × 10 ms = 3 s so the form can update. It returns the text even
    /// on timeout, so a failed Assert.Equal shows the actual text.
    /// </summary>
    static string WaitFor(TerminalForm form, string expected)
    {
        Control box = form.Controls[0];
        for (int i = 0; i < 300 && box.Text != expected; i++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
        return box.Text;
    }

    [Fact]
    public void OpensThePortAndShowsTheDevicesLines()
    {
        TerminalForm form = new TerminalForm(port);
        form.Show();
        Assert.True(port.IsOpen);
        Send("ok\r\n\r\n\nv\n> ");
        // Blank lines must be dropped, each line must end in "\r\n", and the unterminated "> "
        // must not appear.
        Assert.Equal("ok\r\nv\r\n", WaitFor(form, "ok\r\nv\r\n"));
    }

    [Fact]
    public void SendsATypedKey()
    {
        TerminalForm form = new TerminalForm(port);
        form.Show();
        // OnKeyPress is protected, so reflection feeds the key straight to the first control.
        MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
        onKeyPress.Invoke(form.Controls[0], new object[] { new KeyPressEventArgs('A') });
        byte[] rx = new byte[1];
        var read = dev.ReadAsync(rx, 0, 1);
        // Fails if the byte does not arrive within 3 s.
        Assert.True(read.Wait(3000));
        Assert.Equal((byte)'A', rx[0]);
    }

    [Fact]
    public void ClosingLeavesThePortToTheNextForm()
    {
        TerminalForm first = new TerminalForm(port);
        first.Show();
        first.Close();
        Assert.True(port.IsOpen);
        TerminalForm second = new TerminalForm(port);
        second.Show();
        Send("next\n");
        Assert.Equal("next\r\n", WaitFor(second, "next\r\n"));
    }
}
