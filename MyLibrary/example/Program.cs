using System;
using System.IO;
using MyLibrary;

// Runs the licence key check once, then shows what it wrote to the product's error log.
new MyClass();

var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EllaLio", "Log", "ErrorLog.txt");
Console.WriteLine(logPath);
Console.WriteLine(File.Exists(logPath) ? File.ReadAllText(logPath) : "(no error log)");
