// Stands in for the APISerialPort library, which can't be had here: a serial port opened as a file.
using System;
using System.IO;
using System.Threading;

namespace APISerialPort
{
    public class SerialReceivedEventArgs : EventArgs
    {
    }

    public delegate void SerialReceivedEventHandler(object sender, byte[] rxdata, SerialReceivedEventArgs e);

    public class SerialPort
    {
        string portName;
        FileStream stream;

        public event SerialReceivedEventHandler ReceivedEvent;

        public SerialPort(string portName)
        {
            this.portName = portName;
        }

        public bool IsOpen
        {
            get { return stream != null; }
        }

        public void Open()
        {
            stream = new FileStream(portName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();
        }

        void ReadLoop()
        {
            byte[] buffer = new byte[256];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                byte[] rxdata = new byte[count];
                Array.Copy(buffer, rxdata, count);
                SerialReceivedEventHandler handler = ReceivedEvent;
                if (handler != null)
                {
                    handler(this, rxdata, new SerialReceivedEventArgs());
                }
            }
        }

        public void Write(byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }
    }
}
