/*
 * Exercises the logger end to end: sets file, folder and debug minimum, writes each level, a
 * nested exception and a transaction line.
 */
using System;
using UniLib.Logger;

// Writes under the folder it is run from: ExampleLogs/<yyyyMMdd>/example.log and trans.log.
Log log = new Log("example.log", "ExampleLogs");
Log.SetLevel(LEVELS.LVL_DEBUG);

Log.Debug("debug entry");
Log.Info("info entry");
Log.Warn("warn entry");
Log.Error("error entry");
Log.Fatal("fatal entry");

try
{
    throw new InvalidOperationException("outer failure", new Exception("inner cause"));
}
catch (Exception ex)
{
    // The tests expect one line joining outer message, inner exception and stack trace.
    Log.Error(ex);
}

log.SaveTransLog("transaction 42: committed", "trans.log");
Log.Info("transaction saved");

Console.WriteLine("Logs in ExampleLogs/" + DateTime.Now.ToString("yyyyMMdd"));
