/*
 * Counts tokens in text files and turns the counts into ranked keyword lists. ParseAndSave runs
 * Parse over every file in a folder, sharing one table and one running total, then saves the total
 * followed by token and count lines. SortAndSave reads such count files and combines each token's
 * frequency with entropy values from LIST.TXT and keywords from ProPro. It hands the resulting
 * table to SortByEntropy, which writes the highest-scoring entries to Protocol\<name>.protocol.
 * KeyStruct and KeyCompare carry the name and score pairs and order them by score.
 */
namespace Trend
{
    using System;
    using System.Collections;
    using System.IO;

    public class WordSplit
    {
        /// <summary>
        /// Splits each line into tokens and adds them to hashtable and count, which the caller
        /// keeps across files. A run of ASCII letters becomes one uppercased token and a run of
        /// digits one token, while each of / * @ + . : is a token of its own. Every other
        /// character, including spaces and non-ASCII letters, is skipped. For example "GET
        /// /index.html HTTP/1.1" gives GET, /, INDEX, ., HTML, HTTP, /, 1, ., 1, adding 10 to count
        /// and 2 each to /, . and 1.
        /// </summary>
        private void Parse(string filename, ref Hashtable hashtable, ref int count)
        {
            try
            {
                StreamReader reader = new StreamReader(filename);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    for (int index = 0; index < line.Length; index++)
                    {
                        string str = "";
                        if (('a' <= line[index] && 'z' >= line[index]) || ('A' <= line[index] && 'Z' >= line[index]))
                        {
                            str = str + line[index];
                            index++;
                            while (index < line.Length)
                            {
                                if (('a' > line[index] || 'z' < line[index]) && ('A' > line[index] || 'Z' < line[index]))
                                {
                                    // Steps back one so the for loop's increment lands on the
                                    // character that ended the run instead of skipping it.
                                    index--;
                                    break;
                                }
                                str = str + line[index];
                                index++;
                            }
                            str = str.ToUpper();
                        }
                        else if ('0' <= line[index] && '9' >= line[index])
                        {
                            str = str + line[index];
                            index++;
                            while (index < line.Length)
                            {
                                if ('0' > line[index] || '9' < line[index])
                                {
                                    index--;
                                    break;
                                }
                                str = str + line[index];
                                index++;
                            }
                        }
                        else if (line[index] == '/' || line[index] == '*' || line[index] == '@' || line[index] == '+')
                        {
                            str = str + line[index];
                        }
                        else if (line[index] == '.' || line[index] == ':')
                        {
                            str = str + line[index];
                        }
                        else if (index == 0 && line[index] == '\x0002')
                        {
                            // Only at the start of a line, the characters \x0002 \x0004 \x0005 ?
                            // together form one token. On a partial match, index is stepped back
                            // and continue skips the counting. The partial prefix is dropped and
                            // scanning resumes at the character that broke the match.
                            str = str + line[index];
                            index++;
                            if (index >= line.Length || line[index] != '\x0004')
                            {
                                index--;
                                continue;
                            }
                            str = str + line[index];
                            index++;
                            if (index >= line.Length || line[index] != '\x0005')
                            {
                                index--;
                                continue;
                            }
                            str = str + line[index];
                            index++;
                            if (index >= line.Length || line[index] != '?')
                            {
                                index--;
                                continue;
                            }
                            str = str + line[index];
                        }
                        if (str.Length > 0)
                        {
                            if (!hashtable.ContainsKey(str))
                            {
                                hashtable.Add(str, 1);
                            }
                            else
                            {
                                hashtable[str] = ((int) hashtable[str]) + 1;
                            }
                            // count grows once per token, repeats included, so it equals the sum
                            // of all hashtable values.
                            count++;
                        }
                    }
                }
                reader.Close();
            }
            catch (IOException exception)
            {
                // Only IOException is caught here. Other exceptions pass up to ParseAndSave, whose
                // catch then leaves savefile unwritten.
                Console.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Writes savefile as the total token count on the first line, then one "token count" line
        /// per distinct token in Hashtable enumeration order. SortAndSave and Combination read this
        /// layout back.
        /// </summary>
        public void ParseAndSave(string path, string savefile)
        {
            try
            {
                Hashtable hashtable = new Hashtable();
                int count = 0;
                foreach (string str in Directory.GetFiles(path))
                {
                    this.Parse(str, ref hashtable, ref count);
                }
                StreamWriter writer = new StreamWriter(savefile);
                writer.WriteLine(count);
                foreach (DictionaryEntry entry in hashtable)
                {
                    writer.WriteLine("{0} {1}", entry.Key, entry.Value);
                }
                writer.Flush();
                writer.Close();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Each .txt file in path needs a file of the same name under ProPro, and each one's score
        /// table goes to SortByEntropy. LIST.TXT supplies tab-separated keyword and entropy pairs.
        /// A keyword repeated there makes Add throw, so the catch logs it and no file is processed.
        /// </summary>
        public void SortAndSave(string path)
        {
            try
            {
                Hashtable entropy = new Hashtable();
                StreamReader reader = new StreamReader("LIST.TXT");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] strS = line.Split('\t');
                    entropy.Add(strS[0], double.Parse(strS[1]));
                }
                reader.Close();
                string[] files = Directory.GetFiles(path, "*.txt");
                for (int j = 0; j < files.Length; j++)
                {
                    string filename = files[j];
                    Console.WriteLine("\n{0}", filename);
                    Hashtable hashtable = new Hashtable();
                    double total = 0.0;
                    // The bare file name, e.g. "Protocol\HTTP.txt" gives "HTTP.txt", which is also
                    // reused as the ProPro file name.
                    string key = Path.GetFileName(filename);
                    reader = new StreamReader(@"ProPro\" + key);
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only the first tab field is kept, uppercased because matching in this
                        // Hashtable is case-sensitive. A keyword repeated in ProPro is printed and
                        // keeps its first entry.
                        line = line.Split('\t')[0].ToUpper();
                        if (!hashtable.ContainsKey(line))
                        {
                            // Keywords listed in ProPro start at their LIST.TXT entropy; a keyword
                            // absent from LIST.TXT stores null, which stays null when counted below
                            // and is only logged in SortByEntropy.
                            hashtable.Add(line, entropy[line]);
                        }
                        else
                        {
                            Console.WriteLine(line);
                        }
                    }
                    reader.Close();
                    reader = new StreamReader(filename);
                    if ((line = reader.ReadLine()) != null)
                    {
                        // total is the token count from the file header; each frequency below
                        // is divided by it.
                        total = int.Parse(line);
                    }
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] strS = line.Split(' ');
                        // Tokens shorter than three characters, such as "/" or "1", have their
                        // share divided by 40. Each share is sin(count / total / damping). A
                        // 3-character token seen 50 times out of 1000 adds sin(0.05) ≈ 0.04998,
                        // while a 1-character token with the same counts adds sin(0.00125) ≈
                        // 0.00125.
                        double damping = 1.0;
                        if (strS[0].Length < 3)
                        {
                            damping = 40.0;
                        }
                        if (!hashtable.ContainsKey(strS[0]))
                        {
                            hashtable.Add(strS[0], Math.Sin(double.Parse(strS[1]) / total / damping));
                            continue;
                        }
                        // The stored value is read as double?, so a keyword seeded from ProPro
                        // adds this share to its entropy.
                        hashtable[strS[0]] = ((double?) hashtable[strS[0]]) + Math.Sin(double.Parse(strS[1]) / total / damping);
                    }
                    reader.Close();
                    // Drops the ".txt" suffix, so "HTTP.txt" becomes "HTTP".
                    this.SortByEntropy(hashtable, 100, key.Substring(0, key.Length - 4), ref entropy);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Keeps only entries whose key has an entropy value, sorts them ascending by value and
        /// writes the top length entries to type.protocol in the working directory. Each line shows
        /// the value divided by the largest one and multiplied by e to the minus entropy. For
        /// example, value 0.5, largest 2 and entropy 1 give 0.25 × 0.368 ≈ 0.092. A null value
        /// makes the KeyStruct constructor throw before the try, so it reaches the caller.
        /// </summary>
        private void Sort(ref Hashtable hashtable, int length, string type, ref Hashtable entropy)
        {
            ArrayList list = new ArrayList();
            foreach (DictionaryEntry entry in hashtable)
            {
                if (entropy.ContainsKey(entry.Key))
                {
                    list.Add(new KeyStruct(entry.Key, entry.Value));
                }
            }
            list.Sort(new KeyCompare());
            try
            {
                StreamWriter writer = new StreamWriter(type + ".protocol");
                int index = list.Count - 1;
                // The loop stops above end, so a list of at most length entries is written whole
                // and a longer one gives exactly length lines.
                int end = ((index - length) >= 0) ? (index - length) : -1;
                // The list is ascending, so its last entry holds the largest value.
                double max = ((KeyStruct) list[index]).Value;
                while (index > end)
                {
                    writer.WriteLine("{0} {1}", ((KeyStruct) list[index]).KeyName, ((KeyStruct) list[index]).Value / max * Math.Exp(-((double) entropy[((KeyStruct) list[index]).KeyName])));
                    index--;
                }
                writer.Close();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Writes up to length entries of hashtable, highest score first, to
        /// Protocol\&lt;type&gt;.protocol as name and score lines. With length 100 and 250 entries,
        /// index starts at 249 and end is 149, so entries 249 down to 150 are written.
        /// </summary>
        private void SortByEntropy(Hashtable hashtable, int length, string type, ref Hashtable entropy)
        {
            try
            {
                ArrayList list = new ArrayList();
                foreach (DictionaryEntry entry in hashtable)
                {
                    try
                    {
                        KeyStruct item = new KeyStruct {
                            KeyName = (string) entry.Key,
                            Value = (double) entry.Value
                        };
                        list.Add(item);
                    }
                    catch (Exception)
                    {
                        // A null value fails the unboxing to double, so such entries are printed
                        // here and left out of the ranking.
                        Console.WriteLine("{0} {1}", entry.Key, entry.Value);
                    }
                }
                list.Sort(new KeyCompare());
                StreamWriter writer = new StreamWriter(@"Protocol\" + type + ".protocol");
                // An empty list makes index -1, so reading list[index] throws and the catch below
                // logs it.
                int index = list.Count - 1;
                int end = ((index - length) >= 0) ? (index - length) : -1;
                double max = ((KeyStruct) list[index]).Value;
                while (index > end)
                {
                    writer.WriteLine("{0} {1}", ((KeyStruct) list[index]).KeyName, ((KeyStruct) list[index]).Value);
                    index--;
                }
                writer.Close();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        public delegate void Conduct(object value);

        private class KeyCompare : IComparer
        {
            /// <summary>
            /// Orders KeyStruct items by Value alone, ascending, so callers read the list from its
            /// end. ArrayList.Sort is not stable, so equal values may come out in any order.
            /// </summary>
            public int Compare(object x, object y)
            {
                return Comparer.Default.Compare(((WordSplit.KeyStruct) x).Value, ((WordSplit.KeyStruct) y).Value);
            }
        }

        private class KeyStruct
        {
            public string KeyName;
            public double Value;

            public KeyStruct()
            {
            }

            /// <summary>
            /// The object arguments are cast, so a value that is not a boxed double throws, and so
            /// does a null value.
            /// </summary>
            public KeyStruct(object keyname, object value)
            {
                this.KeyName = (string) keyname;
                this.Value = (double) value;
            }
        }
    }
}
