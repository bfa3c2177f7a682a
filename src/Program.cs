/*
 * Dispatches one command-line command to a Generator, then calls Terminate on it whichever branch
 * ran, including the branch that prints the format message.
 */
using System;

namespace PRITAVIK.Gadget.Clock
{
    /// <summary>
    /// Console start: the first argument names the Generator command to run, the next ones are its
    /// arguments.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Generator generator = new Generator();
            // Missing arguments become empty strings. No arguments at all falls to the default
            // branch, and a command given alone passes an empty string to GenerateTime or Deploy.
            string command = args.Length > 0 ? args[0] : string.Empty;
            string argStr = args.Length > 1 ? args[1] : string.Empty;
            switch (command)
            {
                case "GetFontList":
                    Console.WriteLine(generator.GetFontList());
                    break;
                case "GenerateTime":
                    generator.GenerateTime(argStr);
                    break;
                case "Deploy":
                    generator.Deploy(argStr);
                    break;
                case "TestTime":
                    generator.TestTime();
                    break;
                case "CreateImage":
                    // CreateImage needs exactly four arguments: the command, the text to lay out,
                    // the folder of digit images, and the output folder. The output folder is
                    // created first if it is missing.
                    if (args.Length != 4)
                    {
                        goto default;
                    }
                    System.IO.Directory.CreateDirectory(args[3]);
                    GenerateHelper.CreateImage(args[1], args[2], args[3]);
                    break;
                default:
                    Console.WriteLine("参数不符合指定格式。");
                    break;
            }
            generator.Terminate();
        }
    }
}
