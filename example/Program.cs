using System;
using System.IO;

namespace GetSamples
{
    /// <summary>
    /// Example: Example.exe target packet1 [packet2 ...] appends the sample of each raw packet
    /// file to target.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Sample sample = new Sample();
            for (int i = 1; i < args.Length; i++)
            {
                sample.saveSample(args[0], File.ReadAllBytes(args[i]));
            }
        }
    }
}
