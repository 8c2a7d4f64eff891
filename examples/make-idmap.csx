// Writes an old file-based id map (a PersistentDictionary folder) for the service to import at start-up
// from <exe folder>/data/IdMap. Each input line is "<EwsId> <CleanGlobalObjectId> [<original occurrence
// start, UTC>]"; with "string" the folder is the legacy store, whose values are the clean global object ids.
// Otherwise the values are CalteRo's internal ExchangeBookingSyncService.CleanGlobalObjectId, reached by
// reflection. Run from the repository root after a build:
//   csharp -s examples/make-idmap.csx ExchangeBookingSyncService/bin/Debug/net48/data/IdMap [string] < ids.txt
var bin = "ExchangeBookingSyncService/bin/Debug/net48/";
LoadAssembly(System.IO.Path.GetFullPath(bin + "Esent.Collections.dll"));
LoadAssembly(System.IO.Path.GetFullPath(bin + "CalteRo.dll"));
using System.Globalization;
using Microsoft.Isam.Esent.Collections.Generic;

var legacy = Args.Length > 1 && Args[1] == "string";
var valueType = legacy ? typeof(string) : Type.GetType("ExchangeBookingSyncService.CleanGlobalObjectId, CalteRo");
var dictionaryType = typeof(PersistentDictionary<,>).MakeGenericType(typeof(string), valueType);
var dictionary = (IDisposable)Activator.CreateInstance(dictionaryType, Args[0]);
string line;
while ((line = Console.ReadLine()) != null) {
	var fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
	if (fields.Length < 2) continue;
	var value = legacy ? fields[1] : Activator.CreateInstance(valueType, fields[1]);
	if (!legacy && fields.Length > 2)
		valueType.GetField("OriginalOccurrenceStartTime").SetValue(value, (DateTime?)DateTime.Parse(fields[2], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
	dictionaryType.GetProperty("Item").SetValue(dictionary, value, new object[] { fields[0] });
}
dictionary.Dispose();
