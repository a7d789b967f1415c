/*
 * Entry point: runs named tests from an assembly given by path.
 */
using System;

namespace TechTalk.SpecRun.Framework.Executor.OutProc
{
    class Program
    {
        static void Main(string[] args)
        {
            OutProcConsoleApp.Run(args, null);
        }
    }
}
