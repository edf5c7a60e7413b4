/*
 * Builds keyword files from the ProSim folder and merges per-file word counts into one file per
 * folder. CalcSim reads each ProSim .txt file in turn. It checks every line against a
 * case-insensitive table of first words that all files share. Each first word goes only to the
 * .Sim file of the file that listed it first, and later repeats are printed instead. Combination
 * adds up files laid out as WordSplit.ParseAndSave writes them: a total on the first line, then
 * word and count pairs.
 */
namespace Trend
{
    using System;
    using System.Collections;
    using System.IO;

    internal class SimCalc
    {
        public static void CalcSim()
        {
            try
            {
                Hashtable keyTable = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
                // Position of the current file in Directory.GetFiles order, stored in each
                // NextKey.
                int protocolType = 0;
                foreach (string file in Directory.GetFiles("ProSim", "*.txt"))
                {
                    StreamReader reader = new StreamReader(file);
                    Hashtable fileTable = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] strS = line.Split(' ');
                        // Lines with fewer than two space-separated fields are skipped, and fields
                        // after the second are ignored.
                        if (strS.Length >= 2)
                        {
                            if (keyTable.ContainsKey(strS[0]))
                            {
                                // A repeat, even in another letter case, prints the word with its
                                // first keyword and stays out of this file's output.
                                Console.WriteLine("{0} {1}", strS[0], ((NextKey) keyTable[strS[0]]).KeyWord);
                            }
                            else
                            {
                                keyTable.Add(strS[0], new NextKey(strS[1], protocolType));
                                fileTable.Add(strS[0], strS[1]);
                            }
                        }
                    }
                    reader.Close();
                    protocolType++;
                    // Substring(7, Length - 11) removes the 7-character "ProSim\" prefix and the
                    // 4-character ".txt" suffix, e.g. "ProSim\HTTP.txt" becomes "HTTP".
                    StreamWriter writer = new StreamWriter(@"ProSim\" + file.Substring(7, file.Length - 11) + ".Sim");
                    foreach (DictionaryEntry entry in fileTable)
                    {
                        writer.WriteLine("{0} {1}", ((string) entry.Key).ToUpper(), ((string) entry.Value).ToUpper());
                    }
                    writer.Close();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
                // The full exception is printed, then replaced by one that carries only "ERR".
                throw new Exception("ERR");
            }
        }

        /// <summary>
        /// Words are matched case-sensitively, and output goes to Protocol\ plus path minus its
        /// last character, so "HTTP\" writes "Protocol\HTTP.txt". A line with no second field or a
        /// non-numeric value throws. The catch logs it and nothing is written, since the writer
        /// opens after the loop.
        /// </summary>
        public static void Combination(string path)
        {
            try
            {
                Hashtable counts = new Hashtable();
                int total = 0;
                foreach (string file in Directory.GetFiles(path))
                {
                    string line;
                    StreamReader reader = new StreamReader(file);
                    if ((line = reader.ReadLine()) != null)
                    {
                        total += int.Parse(line);
                    }
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] strS = line.Split(' ');
                        if (counts.ContainsKey(strS[0]))
                        {
                            counts[strS[0]] = ((int) counts[strS[0]]) + int.Parse(strS[1]);
                        }
                        else
                        {
                            counts.Add(strS[0], int.Parse(strS[1]));
                        }
                    }
                    reader.Close();
                }
                StreamWriter writer = new StreamWriter("Protocol\\" + path.Substring(0, path.Length - 1) + ".txt");
                writer.WriteLine(total);
                foreach (DictionaryEntry entry in counts)
                {
                    writer.WriteLine("{0} {1}", entry.Key, entry.Value);
                }
                writer.Close();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        private struct NextKey
        {
            public string KeyWord;
            public int ProtocolType;
            /// <summary>
            /// The casts throw unless key is a string or null and type is a boxed int.
            /// </summary>
            public NextKey(object key, object type)
            {
                this.KeyWord = (string) key;
                this.ProtocolType = (int) type;
            }
        }
    }
}
