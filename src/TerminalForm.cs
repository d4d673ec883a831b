/*
 * Serial terminal form: each key typed into the text box is written to the port as a byte, and
 * received bytes are assembled into lines and appended to the box. The constructor subscribes to
 * the port's receive event and opens the port if needed, and closing the form unsubscribes.
 * Receive callbacks are moved to the form's thread before they touch the shared line buffer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using APISerialPort;

namespace LDx_Programmer
{
    public class TerminalForm : Form
    {
        private IContainer components;
        private TextBox textBox1;

        SerialPort device;
        /// <summary>
        /// Holds the unfinished line between receive events; only the form's thread touches it.
        /// </summary>
        StringBuilder DeviceRxBuffer;
        public delegate void SerialReceivedEventHandler(object sender, byte[] rxdata, SerialReceivedEventArgs e);

        APISerialPort.SerialReceivedEventHandler serialHandler;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBox1 = new TextBox();
            this.SuspendLayout();
            this.textBox1.Dock = DockStyle.Fill;
            this.textBox1.Location = new Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.Size = new Size(384, 261);
            this.textBox1.TabIndex = 0;
            this.textBox1.KeyPress += new KeyPressEventHandler(this.textBox1_KeyPress);
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 261);
            this.Controls.Add(this.textBox1);
            this.Name = "TerminalForm";
            this.Text = "Term (type your command here)";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public TerminalForm(SerialPort Device)
        {
            device = Device;
            InitializeComponent();
            // The handle must exist before data can arrive, as Invoke needs it.
            CreateHandle();
            DeviceRxBuffer = new StringBuilder();
            serialHandler = new APISerialPort.SerialReceivedEventHandler(Device_ReceivedEvent);
            device.ReceivedEvent += serialHandler;
            this.FormClosing += TerminalForm_FormClosing;
            if (!device.IsOpen)
            {
                device.Open();
            }
        }

        void TerminalForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Removes the same delegate instance that was added; the port itself stays open.
            device.ReceivedEvent -= serialHandler;
        }

        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The char is cast to a byte, so only its low 8 bits are sent; the box still shows the
            // typed key.
            device.Write(new byte[] { (byte)e.KeyChar });
        }

        void Device_ReceivedEvent(object sender, byte[] rxdata, SerialReceivedEventArgs e)
        {
            // Invoke runs the handler on the form's thread, which owns textBox1, and waits for it
            // to finish. Data that reaches a form as it closes is dropped.
            try
            {
                this.Invoke(new SerialReceivedEventHandler(ShowReceivedLines), new object[] { sender, rxdata, e });
            }
            catch (InvalidOperationException)
            {
            }
        }

        void ShowReceivedLines(object sender, byte[] rxdata, SerialReceivedEventArgs e)
        {
            foreach (byte b in rxdata)
            {
                // CR and LF both end a line, and an empty buffer is skipped, so "OK\r\n" appends
                // "OK" once rather than "OK" and a blank line.
                if (b == 10 || b == 13)
                {
                    if (DeviceRxBuffer.Length > 0)
                    {
                        textBox1.AppendText(String.Format("{0}\r\n", DeviceRxBuffer));
                        DeviceRxBuffer = new StringBuilder();
                    }
                }
                else
                {
                    // Each byte becomes the char with the same code.
                    DeviceRxBuffer.Append((char)b);
                }
            }
        }
    }
}
