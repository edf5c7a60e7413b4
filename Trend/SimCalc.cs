namespace Trend
{
    using System;
    using System.Collections;
    using System.IO;

    internal class SimCalc
    {
        /// <summary>
        /// Reads "keyword next" pairs from each ProSim\*.txt. Keywords compare case-insensitively
        /// and are unique across all files: a keyword already taken by an earlier file is only
        /// logged, never written again.
        /// </summary>
        public static void CalcSim()
        {
            try
            {
                Hashtable hashtable = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
                // protocolType is the file's position in the GetFiles order, so it changes if
                // files are added or renamed.
                int protocolType = 0;
                foreach (string str in Directory.GetFiles("ProSim", "*.txt"))
                {
                    StreamReader reader = new StreamReader(str);
                    Hashtable hashtable2 = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
                    string str2;
                    while ((str2 = reader.ReadLine()) != null)
                    {
                        string[] strArray = str2.Split(new char[] { ' ' });
                        // Lines with fewer than two space-separated fields are ignored; fields
                        // beyond the second are dropped.
                        if (strArray.Length >= 2)
                        {
                            if (hashtable.ContainsKey(strArray[0]))
                            {
                                Console.WriteLine("{0} {1}", strArray[0], ((NextKey) hashtable[strArray[0]]).KeyWord);
                            }
                            else
                            {
                                hashtable.Add(strArray[0], new NextKey(strArray[1], protocolType));
                                hashtable2.Add(strArray[0], strArray[1]);
                            }
                        }
                    }
                    reader.Close();
                    protocolType++;
                    // Substring(7, Length - 11) removes the 7-character "ProSim\" prefix and the
                    // 4-character ".txt" suffix, e.g. "ProSim\HTTP.txt" becomes "HTTP".
                    StreamWriter writer = new StreamWriter(@"ProSim\" + str.Substring(7, str.Length - 11) + ".Sim");
                    foreach (DictionaryEntry entry in hashtable2)
                    {
                        writer.WriteLine("{0} {1}", ((string) entry.Key).ToUpper(), ((string) entry.Value).ToUpper());
                    }
                    writer.Close();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
                // The failure is rethrown as a generic exception after logging, unlike the other
                // methods, which only log.
                throw new Exception("ERR");
            }
        }

        /// <summary>
        /// Merges count files as written by ParseAndSave: header totals are added, and per-token
        /// counts are summed by exact (case-sensitive) key.
        /// </summary>
        public static void Combination(string path)
        {
            try
            {
                Hashtable hashtable = new Hashtable();
                int num = 0;
                foreach (string str in Directory.GetFiles(path))
                {
                    string str2;
                    StreamReader reader = new StreamReader(str);
                    if ((str2 = reader.ReadLine()) != null)
                    {
                        num += int.Parse(str2);
                    }
                    while ((str2 = reader.ReadLine()) != null)
                    {
                        string[] strArray = str2.Split(new char[] { ' ' });
                        if (hashtable.ContainsKey(strArray[0]))
                        {
                            hashtable[strArray[0]] = ((int) hashtable[strArray[0]]) + int.Parse(strArray[1]);
                        }
                        else
                        {
                            hashtable.Add(strArray[0], int.Parse(strArray[1]));
                        }
                    }
                    reader.Close();
                }
                // path is expected to end with a separator, which is stripped to name the output,
                // e.g. "HTTP\" gives Protocol\HTTP.txt.
                StreamWriter writer = new StreamWriter("Protocol\\" + path.Substring(0, path.Length - 1) + ".txt");
                writer.WriteLine(num);
                foreach (DictionaryEntry entry in hashtable)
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
            public NextKey(object key, object type)
            {
                this.KeyWord = (string) key;
                this.ProtocolType = (int) type;
            }
        }
    }
}
