/*
 * Opens a terminal window over the serial port named by the first command-line argument.
 */
using System;
using System.Windows.Forms;
using APISerialPort;

namespace LDx_Programmer
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            SerialPort port = new SerialPort(args[0]);
            Application.Run(new TerminalForm(port));
        }
    }
}
