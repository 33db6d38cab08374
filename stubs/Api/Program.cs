// Stand-in for the account and character web API: runs it alone until Enter is pressed.
using System;
using OddSpell.Api;

var api = args.Length > 0 ? new AccountApi(args[0]) : AccountApi.StartOnFreePort();
if (args.Length > 0)
{
    api.Start();
}
Console.WriteLine($"Account API listening on {api.Url}");
Console.ReadLine();
api.Dispose();
