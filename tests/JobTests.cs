/*
 * Tests that drive the Trend program through its console menu and then check the files it writes
 * or the text it prints. They also test WeigthEstimate.Calculate directly, and the Example
 * program's entry point. Each test builds its input files with Write, runs a job with Run using
 * scripted menu answers, and reads the results back, often with Read. Every test changes the
 * process-wide current directory and console, so parallel runs are turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs in a fresh temporary working folder; menu jobs run through Trend's entry point.
public class JobTests : IDisposable
{
    readonly string start = Environment.CurrentDirectory;
    /// <summary>
    /// A random name, so each test instance gets its own empty folder under the system temp path.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public JobTests()
    {
        Directory.CreateDirectory(dir);
        // Relative paths used by the tests and by the program, such as "ProPro/a.txt", now resolve
        // inside the temp folder.
        Environment.CurrentDirectory = dir;
    }

    public void Dispose()
    {
        // The old directory is restored first, so the folder is no longer the working directory
        // when it is deleted.
        Environment.CurrentDirectory = start;
        Directory.Delete(dir, true);
    }

    static void Write(string path, params string[] lines)
    {
        // GetFullPath resolves against the temp folder, so a bare name such as "LIST.TXT" only
        // needs that folder, which already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllLines(path, lines);
    }

    // Runs Trend's entry point, or the named method of its Test class.
    static string Run(string answers, string method = null)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Each line of answers is read by the menu in turn, for example "F" then "0".
        Console.SetIn(new StringReader(answers));
        Console.SetOut(output);
        try
        {
            // GetMethod finds only public methods, and Invoke passes null arguments, so the named
            // Test method must be public, static and take no parameters.
            MethodInfo job = method == null ? typeof(Trend.WordSplit).Assembly.EntryPoint : typeof(Trend.WordSplit).Assembly.GetType("Trend.Test").GetMethod(method);
            job.Invoke(null, method == null ? new object[] { new string[0] } : null);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    static Dictionary<string, double> Read(string path, char split)
    {
        Dictionary<string, double> result = new Dictionary<string, double>();
        foreach (string line in File.ReadAllLines(path))
        {
            string[] fields = line.Split(split);
            // Add throws on a repeated key, so a result file with a duplicate token also fails the
            // test.
            result.Add(fields[0], double.Parse(fields[1]));
        }
        return result;
    }

    [Fact]
    public void MenuF_ScoresKeywordsBySpreadAcrossFiles()
    {
        Write("ProPro/a.txt", "get\t10", "user\t5", "quit\t100");
        Write("ProPro/b.txt", "GET\t10", "quit\t1", "no value");
        Write("ProPro/c.txt", "get\t10");
        Write("ProPro/d.txt", "get\t10");

        // GET is found in four files, with case ignored, and gets exp(-2.5). USER is found in one
        // file and gets exp(-0.5).
        Run("F\n0\n");

        Dictionary<string, double> list = Read("LIST.TXT", '\t');
        // The "no value" line has no tab and adds no keyword, so only three keys are listed.
        Assert.Equal(3, list.Count);
        Assert.Equal(Math.Exp(-2.5), list["GET"], 9);
        Assert.Equal(Math.Exp(-0.5), list["USER"], 9);
        // 1 is not over 1% of the largest value 100, so QUIT counts in one file only.
        Assert.Equal(Math.Exp(-0.5), list["QUIT"], 9);
    }

    [Fact]
    public void Menu1_CountsTokensPerProtocolThenSaves()
    {
        Write("http/a.txt", "GET /index.html HTTP/1.1");
        Write("http/b.txt", "Get 2024  +");
        Write("LIST.TXT", "GET\t0.5");
        Write("ProPro/http.txt", "get\t1");
        Directory.CreateDirectory("Protocol");

        Run("1\n0\n");

        string[] lines = File.ReadAllLines("Protocol/http.txt");
        // The first line is the total token count. Punctuation counts as tokens: "/index.html" and
        // "HTTP/1.1" give two "/", two "." and two "1", so the counts add up to 13.
        Assert.Equal("13", lines[0]);
        Assert.Equal(new[] { "+ 1", ". 2", "/ 2", "1 2", "2024 1", "GET 2", "HTML 1", "HTTP 1", "INDEX 1" },
            lines.Skip(1).OrderBy(line => line, StringComparer.Ordinal));
        Assert.True(File.Exists("Protocol/http.protocol"));
        // Checks that output paths were made as real subfolders, not as file names containing a
        // backslash.
        Assert.DoesNotContain(Directory.GetFiles("."), name => name.Contains("\\"));
    }

    [Fact]
    public void Menu3_WritesScoredTokensOfEachCountFile()
    {
        Write("LIST.TXT", "GET\t0.5", "USER\t0.25");
        // QUIT is not in LIST.TXT, so it has no score and is left out, even where it is counted.
        Write("ProPro/http.txt", "get\t3", "quit\t1");
        // The first line, 100, is the total that each count is divided by.
        Write("Protocol/http.txt", "100", "GET 10", "AB 40", "HOST 5", "QUIT 5");

        Run("3\n0\n");

        string[] lines = File.ReadAllLines("Protocol/http.protocol");
        // Lines come in falling weight order: about 0.5998, 0.04998, then 0.0099998. USER is
        // listed but not counted here, so it gives no line.
        Assert.Equal(new[] { "GET", "HOST", "AB" }, lines.Select(line => line.Split(' ')[0]));
        Dictionary<string, double> weight = Read("Protocol/http.protocol", ' ');
        // GET has a LIST.TXT score of 0.5 and a count of 10 out of 100, so its weight is 0.5 +
        // sin(0.1).
        Assert.Equal(0.5 + Math.Sin(0.1), weight["GET"], 9);
        Assert.Equal(Math.Sin(0.05), weight["HOST"], 9);
        // Tokens shorter than three characters are damped 40 times.
        Assert.Equal(Math.Sin(0.01), weight["AB"], 9);
    }

    [Fact]
    public void MenuS_WritesEachKeywordPairOnce()
    {
        Write("ProSim/a.txt", "get host", "user pass", "single");
        Write("ProSim/b.txt", "GET HOST", "retr ok");

        Run("S\n0\n");

        // A keyword taken by the file read first is not written again for the other.
        string[] lines = File.ReadAllLines("ProSim/a.Sim").Concat(File.ReadAllLines("ProSim/b.Sim")).ToArray();
        Assert.Equal(new[] { "GET HOST", "RETR OK", "USER PASS" }, lines.OrderBy(line => line, StringComparer.Ordinal));
        Assert.Contains("USER PASS", File.ReadAllLines("ProSim/a.Sim"));
    }

    [Fact]
    public void Menu2_GuessesProtocolFromWeightsAndKeywordPairs()
    {
        // Protocol.txt comes from the test output folder and sets the protocol list that Calculate
        // reads.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Protocol.txt"), "Protocol.txt");
        Write("Protocol/http.protocol", "HTTP 1");
        Write("Protocol/ftp.protocol", "GET 1.5");
        // GET followed by / gives http a bonus of 2, which outweighs ftp's GET.
        Write("ProSim/http.Sim", "GET /");
        Write("DataTest/t.txt", "GET /a.zip HTTP/1.1", "HOST x");

        string[] lines = Run("2\nt\n0\n").Split(new[] { Environment.NewLine }, StringSplitOptions.None);

        // http scores 3, from HTTP's weight of 1 plus the pair bonus of 2. ftp only gets GET's
        // 1.5.
        Assert.Contains("http:3", lines);
        Assert.Contains("ftp:1.5", lines);
        Assert.Contains("Other:0", lines);
        // The printed file type is 7: a GET of a .zip name, the same case the Calculate test
        // checks.
        Assert.Contains("文件类型:7", lines);
        Assert.Contains("测试数据2条", lines);
        Assert.Contains("协议类型可能是:http", lines);
    }

    [Fact]
    public void RanTest_CountsRightGuessesOfChosenProtocol()
    {
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Protocol.txt"), "Protocol.txt");
        Write("Protocol/http.protocol", "GET 1");
        Write("Protocol/ftp.protocol", "GET 0.5");
        Write("DataTest/http.txt", "GET /", "HOST x");

        // The answer "0" picks the first protocol, which is http, as weight[0] in the Calculate
        // test shows.
        string output = Run("0\n", "RanTest");

        // One run of the chosen type's file, guessed right.
        Assert.Contains(Environment.NewLine + "1" + Environment.NewLine, output);
    }

    [Fact]
    public void MenuTFIDF_PrintsShareOfLowerCaseLines()
    {
        Write("smtp/smtp.txt", "hello", "HELLO", "mail from", "data");

        string output = Run("TFIDF\n0\n");

        Assert.Contains("0.5", output);
    }

    [Fact]
    public void Calculate_SumsProtocolWeightsAndFindsTransferredFile()
    {
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Protocol.txt"), "Protocol.txt");
        Write("Protocol/http.protocol", "GET 0.5", "HOST 0.25");
        Write("Protocol/ftp.protocol", "RETR 1", "GET 0.125", "bad line");
        ETReporterClient.WeigthEstimate estimate = new ETReporterClient.WeigthEstimate();
        double[] weight = new double[estimate.m_ProtocolCount];
        byte fileType = 0;

        byte[] data = Encoding.ASCII.GetBytes("GET /a.zip HTTP/1.1 Host: x");
        // http gets GET 0.5 plus HOST 0.25, since "Host:" matches whatever its case. ftp gets only
        // GET's 0.125.
        estimate.Calculate(ref data, ref weight, ref fileType);
        Assert.Equal(9, weight.Length);
        Assert.Equal("Other", estimate.m_ProtocolType[8]);
        // The "bad line" entry has no number, and loading goes on past it.
        Assert.Equal(0.75, weight[0]);
        Assert.Equal(0.125, weight[1]);
        Assert.Equal(7, fileType);

        data = Encoding.ASCII.GetBytes("retr x.EXE");
        estimate.Calculate(ref data, ref weight, ref fileType);
        // weight[0] falls back to 0, so each call overwrites the array rather than adding to it.
        Assert.Equal(0, weight[0]);
        Assert.Equal(1, weight[1]);
        // "retr" with ".EXE" gives type 1, which shows that commands and extensions are matched
        // whatever their case.
        Assert.Equal(1, fileType);

        // No transfer command, or an extension that is not listed: no file type.
        data = Encoding.ASCII.GetBytes("HOST a.zip");
        estimate.Calculate(ref data, ref weight, ref fileType);
        Assert.Equal(0xFF, fileType);
        data = Encoding.ASCII.GetBytes("STOR a.xyz");
        estimate.Calculate(ref data, ref weight, ref fileType);
        Assert.Equal(0xFF, fileType);
    }

    [Fact]
    public void SaveSampleExample_AppendsBytes40To89OfEachPacketFile()
    {
        byte[] packet = new byte[100];
        for (int i = 0; i < packet.Length; i++)
        {
            // The bytes cycle through A to Z, so byte 40 is 'A' + 14, which is 'O'.
            packet[i] = (byte)('A' + i % 26);
        }
        File.WriteAllBytes("a.bin", packet);
        packet[40] = (byte)'z';
        File.WriteAllBytes("b.bin", packet);
        File.WriteAllText("samples.txt", "old");

        Assembly.Load("Example").EntryPoint.Invoke(null, new object[] { new string[] { "samples.txt", "a.bin", "b.bin" } });

        string sample = Encoding.ASCII.GetString(packet, 41, 49);
        // Each packet adds its byte 40 and then bytes 41 to 89 after the existing "old". Only byte
        // 40 differs between the two files.
        Assert.Equal("old" + "O" + sample + "z" + sample, File.ReadAllText("samples.txt"));
    }
}
