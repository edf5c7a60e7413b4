/*
 * Console tool around the protocol keyword data that WeigthEstimate reads. Main loops on a menu:
 * "1" and "3" hand protocol folders to WordSplit, and "2" scores a test file with WeigthEstimate
 * and names the top protocol. "F" writes each keyword from the ProPro files to LIST.TXT with a
 * score that falls as the keyword spreads over more files. "S" calls SimCalc, and "TFIDF" measures
 * how many lines are mostly lowercase. Mean, StdDev and Median in Statistics read an int array as
 * a histogram, with index as value and entry as count.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;

namespace Trend
{
    class FilterLearning
    {
        /// <summary>
        /// Keyword from every .protocol file, mapped to a sequential index set by LoadData.
        /// </summary>
        Hashtable m_KeyWord;
        /// <summary>
        /// Protocol names: full file paths while loading, then bare names that Filter uses as
        /// directory names.
        /// </summary>
        string[] m_ProType;
        int m_ProCount;
        int m_KeyCount;

        /// <summary>
        /// Each matching file in path holds "key&lt;split&gt;value" lines. Per file, the first
        /// value for each uppercased key is kept, and keyTable collects every key seen in any file.
        /// </summary>
        public static void Filter(string path, string ext, char split)
        {

            try
            {
                string[] files = Directory.GetFiles(path, ext);
                Hashtable keyTable = new Hashtable();
                ArrayList resList = new ArrayList();
                foreach (string file in files)
                {

                    Console.WriteLine(file);
                    StreamReader sr = new StreamReader(file);
                    Hashtable resTable = new Hashtable();
                    string str = null;
                    while ((str = sr.ReadLine()) != null)
                    {
                        string[] strS = str.Split(split);
                        if (strS.Length < 2)
                        {
                            continue;
                        }
                        strS[0] = strS[0].ToUpper();

                        if (!resTable.ContainsKey(strS[0]))
                            resTable.Add(strS[0], double.Parse(strS[1]));//统计度量量

                        if (!keyTable.ContainsKey(strS[0]))
                            keyTable.Add(strS[0],(double)0);//搜集全部关键字
                    }
                    resList.Add(resTable);

                    sr.Close();
                }

                //========================================计算熵==============================================================

                int[] data=new int[files.Length];
                double[] key = new double[keyTable.Count];
                int n = 0;
                // For each key, a file is marked 1 when its value is above 1% of that key's
                // largest value over all files, else 0. The entropy of these marks is log2 of the
                // number of 1s, since Entropy divides each 1 by their count.
                foreach (DictionaryEntry entry in keyTable)
                {
                    Array.Clear(data, 0, data.Length);
                    double max = 0;
                    for (int i = 0; i < resList.Count;i++)
                    {
                        Hashtable weightTable = (Hashtable)resList[i];
                        if(weightTable.ContainsKey(entry.Key)&&(max<(double)weightTable[entry.Key]))
                        {
                            max = (double)weightTable[entry.Key];
                        }
                    }

                    for (int i = 0; i < resList.Count; i++)
                    {
                        Hashtable weightTable = (Hashtable)resList[i];
                        if (weightTable.ContainsKey(entry.Key))
                        {
                            //计算熵
                            //所占比例>%1
                            data[i] = (double)weightTable[entry.Key] / max > 0.01 ? 1 : 0;
                        }
                    }

                    // A key strong in 4 files gives four marks of 1 with p = 0.25 each, so entropy
                    // 2; a key in one file gives 0.
                    key[n] = Statistics.Entropy(data);

                    n++;
                }

                //===============================================================================================
                StreamWriter sw = new StreamWriter("LIST.TXT");
                // Both loops enumerate the same unmodified keyTable, so key[n] lines up with the
                // entry written. The score is exp(-H-0.5): 0.607 for H 0 and about 0.082 for H 2,
                // so keys confined to fewer files score higher.
                n = 0;
                foreach (DictionaryEntry entry in keyTable)
                {
                    sw.WriteLine("{0}\t{1}", entry.Key, Math.Exp(-key[n]-0.5));
                    n++;
                }
                sw.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public FilterLearning()
        {}

        /// <summary>
        /// Must run before Filter and Learning. Collects the first space-separated word of every
        /// line in the Protocol\*.protocol files, then numbers the keywords and sets both counts.
        /// </summary>
        public void LoadData()
        {
            m_ProType = Directory.GetFiles("Protocol\\", "*.protocol");
            m_KeyWord = new Hashtable();
            int count = 0;
            foreach (string file in m_ProType)
            {
                try
                {
                    StreamReader sr = new StreamReader(file);
                    string str=null;
                    while ((str = sr.ReadLine()) != null)
                    {
                        str = str.Split(' ')[0];
                        if (!m_KeyWord.ContainsKey(str))
                            m_KeyWord.Add(str, 0);
                    }
                    sr.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

            }

            // Enumerates a copy because assigning values in m_KeyWord while enumerating it would
            // make the enumerator throw; indexes follow the copy's enumeration order, starting at
            // 0.
            foreach (DictionaryEntry item in new Hashtable(m_KeyWord))
            {
                m_KeyWord[item.Key] = count;
                count++;
            }

            m_ProCount = m_ProType.Length;
            m_KeyCount = m_KeyWord.Count;

            // "Protocol\http.protocol" becomes "http".
            for (int i = 0; i < m_ProCount; i++)
            {
                //去掉扩展名
                m_ProType[i] = Path.GetFileNameWithoutExtension(m_ProType[i]);
            }
        }

        /// <summary>
        /// Allocates per-protocol keyword arrays and reads one line from each protocol's first file
        /// in order, stopping at the first reader already at its end; all readers are closed before
        /// returning.
        /// </summary>
        public void Filter()
        {
            StreamReader[] strS = new StreamReader[m_ProCount];
            for (int i = 0; i < m_ProCount; i++)
            {
                // Each protocol name is used as a directory; if any is empty the method closes
                // the earlier readers and returns.
                string[] files = Directory.GetFiles(m_ProType[i]);
                if (files.Length == 0)
                {
                    for (int j = 0; j < i; j++)
                        strS[j].Close();
                    return;
                }
                strS[i] = new StreamReader(files[0]);
            }

            // keyData[protocol, keyword] holds one byte per protocol.
            byte[, ][] keyData;
            keyData = new byte[m_ProCount, m_KeyCount][];

            for (int i = 0; i < m_ProCount; i++)
            {
                for (int j = 0; j < m_KeyCount; j++)
                {
                    keyData[i, j] = new byte[m_ProCount];
                }
            }

            double[] infrom = new double[m_KeyCount];

            for (int i = 0; i < m_ProCount; i++)
            {
                string str = strS[i].ReadLine();
                if (str == null)
                    break;
            }

            for (int i = 0; i < m_ProCount; i++)
            {
                strS[i].Close();
            }
        }

        /// <summary>
        /// data[j, key] must hold m_ProCount values, each 0 or 1 because it indexes a two-slot
        /// array; any other value throws. For column key, pop becomes the mean entropy of the 0/1
        /// split within each protocol row, and entropy is taken over all m_ProCount squared values
        /// together.
        /// </summary>
        public void Learning(int key, ref int[,][] data)
        {
            if (data == null)
                return;

            int[] all = new int[2] { 0, 0 };
            int[] bits = new int[2];
            
            double pop = 0;
            for (int j = 0; j < m_ProCount; j++)
            {
                Array.Clear(bits, 0, 2);
                int[] filed = data[j, key];
                for (int k = 0; k < m_ProCount; k++)
                {
                    int p = filed[k];
                    bits[p]++;
                    all[p]++;
                }
                // With m_ProCount 2, a row [1, 0] gives bits {1, 1} and entropy 1, while a row [1,
                // 1] gives 0.
                pop += Statistics.Entropy(bits, m_ProCount);
            }

            pop /= m_ProCount;

            double entropy = Statistics.Entropy(all, m_ProCount * m_ProCount);
        }
    }

    public class Statistics
    {
        /// <summary>
        /// Weighted mean of the indexes with the entries as weights: {1, 0, 3} gives (0*1 + 2*3) /
        /// 4 = 1.5.
        /// </summary>
        public static double Mean(int[] values)
        {
            int val;
            int total = 0;
            int weight = 0;
            for (int index = 0, last = values.Length; index < last; index++)
            {
                val = values[index];
                total += index * val;
                weight += val;
            }
            return (double)total / (double)weight;
        }

        /// <summary>
        /// Square root of the weighted variance of the indexes about Mean: for {1, 0, 3}, (2.25*1 +
        /// 0.25*3) / 4 = 0.75, so about 0.866.
        /// </summary>
        public static double StdDev(int[] values)
        {
            double average = Statistics.Mean(values);
            double squareSum = 0;
            double diff;
            int val;
            int total = 0;

            for (int index = 0, last = values.Length; index < last; index++)
            {
                val = values[index];
                diff = index - average;
                squareSum += diff * diff * val;
                total += val;
            }
            return Math.Sqrt(squareSum / total);
        }

        /// <summary>
        /// Returns the first index where the running total reaches half the sum, halved by integer
        /// division: {1, 0, 3} sums to 4, half is 2, reached at index 2. An empty or all-zero array
        /// returns 0.
        /// </summary>
        public static int Median(int[] values)
        {
            int sum = 0;
            int length = values.Length;
            for (int i = 0; i < length; i++)
            {
                sum += values[i];
            }
            int half = sum / 2;
            int accum = 0;
            int j = 0;
            while (j < length)
            {
                accum += values[j];
                if (accum >= half)
                    break;
                j++;
            }

            return j;
        }

        /// <summary>
        /// 计算信息商
        /// </summary>
        /// <param name="values">从大到小的数组</param>
        public static double Entropy(int[] values)
        {
            // Totals the entries and passes the sum on, so the result is the entropy of the
            // entries as proportions; their order does not change it.
            int count = 0;
            for (int i = 0, last = values.Length; i < last; i++)
            {
                count += values[i];
            }
            return Entropy(values, count);
        }

        /// <summary>
        /// Shannon entropy in bits of values[i] / total, with zero entries skipped and total taken
        /// as given rather than summed. {2, 2} with total 4 gives 1, and {1, 1, 2} gives 1.5.
        /// </summary>
        public static double Entropy(int[] values, int total)
        {
            int count = values.Length;

            double entropy = 0;
            double p;
            for (int i = 0; i < count; i++)
            {
                p = (double)values[i] / (double)total;
                if (p != 0)
                    entropy += -p * Math.Log(p, 2);
            }

            return entropy;
        }
    }


    class Test
    {
        /// <summary>
        ///  解析下载数据，得到web页面z中的关键字,按协议而分
        /// </summary>
        /// <param name="path">HTML文档根目录</param>
        public static void Make(string path)
        {
            // Passes Protocol\<path>.protocol as the output name, the pattern WeigthEstimate and
            // LoadData read.
            WordSplit w = new WordSplit();
            w.ParseAndSave(path, "Protocol\\" + path + ".protocol");
        }

        public static void Save()
        {
            WordSplit w = new WordSplit();
            w.SortAndSave("Protocol");
        }

        public static void Parse(string type, int idx)
        {
            try
            {
                // Ticks count 100-nanosecond units, so the difference times 100 is printed as
                // nanoseconds; the time includes loading all protocol files.
                long tick = DateTime.Now.Ticks;
                ETReporterClient.WeigthEstimate estimate = new ETReporterClient.WeigthEstimate();

                int protocolCount = estimate.m_ProtocolCount;
                StreamReader sr = new StreamReader("DataTest\\" + type + ".txt");
                double[] dBPro = new double[protocolCount];
                string str;
                double[] dataBasePro = new double[protocolCount];

                int count = 0;
                for (int i = 0; i < protocolCount; i++)
                {
                    dBPro[i] = 0;
                    dataBasePro[i] = 0;
                }

                byte fileType = 0x00;
                while ((str = sr.ReadLine()) != null)
                {
                    ++count;

                    // Characters outside ASCII become '?' bytes. Each line is scored on its own
                    // and added to the running totals.
                    byte[] data = Encoding.ASCII.GetBytes(str);
                    estimate.Calculate(ref data, ref dBPro, ref fileType);
                    for (int i = 0; i < protocolCount; i++)
                    {
                        dataBasePro[i] += dBPro[i];
                    }
                    // 0xFF means no extension was matched in this line.
                    if (fileType!=0xFF)
                    Console.WriteLine("文件类型:{0}", fileType);
                }
                sr.Close();

                Console.WriteLine("用时:{0} ns", (DateTime.Now.Ticks - tick) * 100);
                Console.WriteLine("测试数据{0}条", count);
                count = 0;
                Console.WriteLine("================================");
                // count is reused as the index of the largest total; ties keep the earlier
                // protocol.
                for (int i = 0; i < protocolCount; i++)
                {
                    if (dataBasePro[count] < dataBasePro[i])
                        count = i;
                    Console.WriteLine("{0}:{1}", estimate.m_ProtocolType[i], dataBasePro[i]);
                }
                Console.WriteLine("================================");
                Console.WriteLine("协议类型可能是:{0}", estimate.m_ProtocolType[count]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Lists protocols by index, reads the chosen index from the console, and scores every line
        /// of that protocol's test file in one pass.
        /// </summary>
        public static void RanTest()
        {
            #region
            try
            {
                ETReporterClient.WeigthEstimate estimate = new ETReporterClient.WeigthEstimate();

                int protocolCount = estimate.m_ProtocolCount;
                for (int i = 0; i < protocolCount; i++)
                {
                    Console.WriteLine(i+":"+estimate.m_ProtocolType[i]);
                }

                string str = null;
                str = Console.ReadLine();
                // A non-number or an out-of-range index throws and is printed by the catch.
                int type = int.Parse(str);

                Random rand = new Random();
                StreamReader sr = new StreamReader("DataTest\\" + estimate.m_ProtocolType[type] + ".txt");

                int count = 0;
                double intotal = 0;

                for (int gp = 0; gp < 1; gp++)
                {
                    double[] dBPro = new double[protocolCount];
                    double[] dataBasePro = new double[protocolCount];
                    byte fileType = 0xFF;
                    int n = 0;
                    while ((str = sr.ReadLine()) != null)
                    {
                        byte[] data = Encoding.ASCII.GetBytes(str);
                        estimate.Calculate(ref data, ref dataBasePro, ref fileType);
                        if (fileType != 0xFF)
                            Console.WriteLine("FileType:" + fileType);
                        ++n;

                        for (int i = 0; i < protocolCount; i++)
                        {
                            dBPro[i] += dataBasePro[i];
                        }
                    }


                    int imax = 0;
                    for (int i = 0; i < protocolCount; i++)
                    {
                        if (dBPro[i] > dBPro[imax])
                            imax = i;
                    }

                    intotal += dBPro[type];
                    ++count;

                    // A wrong winner counts as a miss only when its total is above 1, so the
                    // printed count is 0 for a miss and 1 otherwise. intotal / n is the chosen
                    // protocol's average score per line.
                    if (imax != type)
                    {
                        if (dBPro[imax] > 1)
                        {
                            Console.WriteLine("Error:" + dBPro[imax]);
                            Console.WriteLine("Protocol:" + estimate.m_ProtocolType[imax]);
                            --count; //输出错误答案
                        }
                    }

                    Console.WriteLine(count);
                    Console.WriteLine(intotal/n);
                }

                sr.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            #endregion
        }


        static void Main(string[] args)
        {
            // The loop ends on "0" or at end of input, where ReadLine returns null; any other
            // unlisted answer just prompts again.
            string ans=null;
            do
            {
                Console.Write("训练数据/测试数据/整合数据/过滤/相关性/END(1/2/3/F/S/0)");
                ans = Console.ReadLine();
                switch(ans)
                {
                    case "1":
                        MakeAll();
                        break;
                    case "2":
                        Console.Write("测试类型(http/ftp/pop3……)：");
                        string str = Console.ReadLine();
                        Parse(str, 1000);
                        break;
                    case "3":
                        Save();
                        break;
                    case "F":
                        FilterLearning.Filter("ProPro", "*.txt", '\t');
                        break;
                    case "S":
                        SimCalc.CalcSim();
                        break;
                    case "TFIDF":
                        //求每段濒都有词汇出现,模拟TFIDF
                        //统计正确率
                        StreamReader sr = new StreamReader("smtp\\smtp.txt");
                        string line;
                        // Counts the lines of smtp\smtp.txt in which more than 90% of characters
                        // are lowercase a to z. A 20-character line with 19 such letters scores
                        // 0.95 and counts; an empty line gives 0/0, which fails the test, so it
                        // counts only toward total.
                        int total = 0, right = 0;
                        while ((line = sr.ReadLine()) != null) 
                        {
                            double sum = 0; //重合比率sum
                            for (int i = 0; i < line.Length; i++)
                            {
                                if (line[i] >= 'a' && line[i] <= 'z')
                                    sum++;
                            }

                            if (sum / line.Length > 0.9)
                            {
                                right++;
                            }
                            total++;
                        }
                        Console.WriteLine((double)right/(double)total);
                        sr.Close();
                        break;
                }
            } while (ans != "0" && ans != null);
        }

        /// <summary>
        /// Passes each of the eight fixed protocol names to WordSplit with
        /// Protocol\&lt;name&gt;.txt as the output name, then runs Save.
        /// </summary>
        public static void MakeAll()
        {
            //把多个协议集合成一个
            WordSplit w = new WordSplit();
            string[] str = { "http", "ftp", "pop3", "smtp", "cifs", "IRC", "IMAP", "NNTP" };

            foreach (string s in str)
            {
                w.ParseAndSave(s, "Protocol\\" + s + ".txt");
            }
            Save();
        }

    }
}
