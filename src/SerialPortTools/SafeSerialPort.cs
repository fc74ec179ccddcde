using System;
using System.Linq;
using System.IO.Ports;
using System.IO;

namespace SerialPortTools
{
    /// <summary>
    /// A SerialPort whose Open never throws, and whose Dispose also closes the stream captured by
    /// the last successful Open.
    /// </summary>
    public class SafeSerialPort : SerialPort
    {
        private Stream theBaseStream;

        public SafeSerialPort(string portName, int baudRate) : base(portName, baudRate) { }

        public SafeSerialPort() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Container != null)
            {
                Container.Dispose();
            }

            // Remove the stream to avoid a crash bug in Mono/Linux.
            // SerialPort overloads, but does not override, Dispose(). 
            // As a result, the base class's (Component) Dispose() 
            // method is called. Component's Dispose() method only 
            // disposes of the stream if it knows about it, which 
            // SerialPort never told it about. 
            // Here we fix that.

            try
            {
                if (theBaseStream?.CanRead == true)
                {
                    theBaseStream?.Close();
                    // Undoes the SuppressFinalize done in Open, so the closed stream finalizes
                    // normally.
                    System.GC.ReRegisterForFinalize(theBaseStream);
                }
            }
            catch
            {

            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// This hides SerialPort.Open rather than overriding it, so only calls through a
        /// SafeSerialPort reference reach it. Errors are swallowed, so callers must check IsOpen.
        /// </summary>
        public new void Open()
        {
            try
            {
                base.Open();

                // Now that the port is open, let's suppress Finalize from
                // being called since we need to get it into the
                // Component's list of disposables so it's closed 
                // when Component's Dispose() gets called.
                // See http://en.wikipedia.org/wiki/Finalize#Criticism

                theBaseStream = this.BaseStream;
                System.GC.SuppressFinalize(BaseStream);
            }
            catch
            {

            }
        }

        /// <summary>
        /// This also hides Dispose(). Calls through a base reference still reach the Dispose(bool)
        /// override above, because that method is virtual.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
        }
    }
}
