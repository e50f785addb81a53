/*
 * Writes NMEA sentences to a serial port and reports progress and errors through the inherited
 * OperationInProgress messages. Initialize must open the port before WriteSentences or Close.
 * Before that the port is null, so those calls throw, and they then report the error the same way
 * as any other failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using Bravetec.Commons.Reporting;

namespace Bravetec.Commons.GPS.NMEA
{
    public class GPSSerialDevice : OperationInProgress
    {
        private const int BufferLength = 140;
        private string portName;
        private int baudRate;
        private SerialPort port;

        public GPSSerialDevice(string portName, int baudRate)
        {
            this.portName = portName;
            this.baudRate = baudRate;
        }

        public bool Initialize()
        {
            try
            {
                // Opening the port can throw if the port is missing or busy. The exception is
                // caught and reported, and the method returns false.
                port = new SerialPort(portName, baudRate);
                port.Open();
                port.ReadTimeout = 10;
                return true;
            }
            catch (Exception e)
            {
                sendInProgressErrorMessage("Error while opening COM port [" + portName
                    + "] at speed [" + baudRate + "]: " + e.Message);
                return false;
            }
        }

        public bool Close()
        {
            try
            {
                port.Close();
            }
            catch (Exception e)
            {
                sendInProgressErrorMessage("Error while writing closing COM port: " + e.Message);
            }
            // Close reports a failure but still returns true.
            return true;
        }

        public bool WriteSentences(List<NMEASentence> sentences)
        {
            try
            {
                for (int i = 0; i < sentences.Count; i++)
                {
                    // Each sentence is sent as ASCII followed by CRLF. If one write fails, the
                    // loop stops, but the sentences already written stay sent, and the method
                    // returns false.
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(sentences[i].RawSentence + NMEASentence.EndOfSentence);
                    port.Write(buffer, 0, buffer.Length);

                    sendInProgressInfoOutMessage(sentences[i].RawSentence);
                }

                return true;
            }
            catch (Exception e)
            {
                sendInProgressErrorMessage("Error while writing frame on COM port: " + e.Message);
                return false;
            }
        }
    }
}
