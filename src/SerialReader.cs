/*
 * Feeds CardReader's buffer from a serial port. The constructor opens the port, and each
 * DataReceived event appends all available text under the buffer lock and restarts the
 * quiet-period timer.
 */
using System.IO.Ports;

namespace Pelrinex
{
    public class SerialReader : CardReader
    {
        // Constructs serial port instance
        public SerialReader(string port)
        {
            serialPort = new SerialPort(port);


            serialPort.DataReceived += serialPort_DataReceived;
            serialPort.Open();
        }

        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (Enabled)
            {
                lock (data)
                    data.Append(serialPort.ReadExisting());
                Restart();
            }
        }

        /// <summary>
        /// Empty, so keyed characters never reach the buffer; input comes only from the port.
        /// </summary>
        public override void Read(char key_code)
        {
        }

        // close serial port before destroing object
        public override void Dispose()
        {
            // Closes the port before the base class releases the timer.
            serialPort.Close();
            base.Dispose();
        }

        private SerialPort serialPort;
    }

}
