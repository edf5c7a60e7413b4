/*
 * Decodes a fixed ASCII slice of a packet into Data, then appends that text to a file; saveSample
 * runs both steps in order.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace GetSamples
{
    public class Sample
    {
        private String Data;

        public Sample()
        {
            Data = "";
        }

        public String getString(byte[] packet)
        {
            // Reads bytes 40 through 89, so the packet must hold at least 90 bytes or this throws.
            return Encoding.ASCII.GetString(packet, 40, 50);
        }

        public void saveInFile(String filename)
        {
            // Append creates a missing file and writes after any existing content.
            FileStream fs = new FileStream(filename, FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);
            sw.Write(Data);
            sw.Flush();
            fs.Flush();
            sw.Close();
            fs.Close();
        }

        public void saveSample(string filename, byte[] packet) {
            Data = getString(packet);
            saveInFile(filename);
        }
    }
}
