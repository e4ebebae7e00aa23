// Connects to a PLC (the first argument, else 127.0.0.1), stops and starts it (printing its state),
// writes a small file and reads it back, writes a variable and reads it back, disconnects, then
// parses a few lines of metadata and prints the elements with their instance paths.
using System;
using System.Text;
using RenbeTo.PlciDotNet;

string address = args.Length > 0 ? args[0] : "127.0.0.1";
using var plci = new Plci();
plci.Connect(address);
Console.WriteLine($"Connected to {plci.Address}:{plci.Port}");

var control = plci.GetService<IPlcControlService>();
var attributes = plci.GetService<IDeviceAttributeService>();
control.StopPlc();
Console.WriteLine($"PLC stopped, state: {attributes.GetAttribute<PlcState>(StandardDeviceAttribute.PlcState)}");
control.StartPlc(StartMode.WarmStart);
Console.WriteLine($"PLC started (warm start), state: {attributes.GetAttribute<PlcState>(StandardDeviceAttribute.PlcState)}");

var files = plci.GetService<IFileService>();
byte[] text = Encoding.UTF8.GetBytes("Hello, PLC!");
int handle = files.OpenWrite("example.txt");
files.Write(handle, text);
files.Close(handle);
handle = files.OpenRead("example.txt");
files.Read(handle, out byte[] read, 0);
files.Close(handle);
Console.WriteLine($"Wrote {text.Length} bytes to example.txt, read back: \"{Encoding.UTF8.GetString(read)}\"");

var data = plci.GetService<IDataAccessService>();
data.WriteVariables(new[] { "Main.setpoint" }, new object[] { 21.5 });
Console.WriteLine($"Wrote Main.setpoint = 21.5, read back: {data.ReadVariables(new[] { "Main.setpoint" })[0]}");

plci.Disconnect();
Console.WriteLine("Disconnected");

using var parser = new MetaDataParser();
parser.Init(Encoding.UTF8.GetBytes(
    "resource RES CONFIG\n" +
    "  program Main MainProgram\n" +
    "    elementary counter DINT\n" +
    "    array points Point lower=0 upper=3\n" +
    "      elementary x REAL\n"));
Console.WriteLine("Metadata elements and their instance paths:");
PrintElements(parser.GetMetaRoot());

static void PrintElements(MetaElement element)
{
    for (; element != null; element = element.GetNextElement())
    {
        Console.WriteLine($"{new string(' ', 2 * (int)element.GetInstancePathDepth())}{element.GetName()}: {element.GetInstancePath()}");
        PrintElements(element.GetChild());
    }
}
