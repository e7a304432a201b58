// Stand-in for the game server's internal-id service (the game server is not part of this
// repository). Listens on 127.0.0.1 at the port given on its command line and answers the POST that
// HttpUtils.HttpPost sends, headers tableName and ids ("1001,1002"), with "[n,n]": an id gets the
// next number of its table the first time it is asked, and the same number after.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

static class Program
{
    static void Main(string[] args)
    {
        var tables = new Dictionary<string, Dictionary<string, int>>();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("internal id stand-in on 127.0.0.1:{0}", args[0]);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string table = context.Request.Headers["tableName"] ?? "";
            string[] ids = (context.Request.Headers["ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            if (!tables.TryGetValue(table, out var numbers))
                tables[table] = numbers = new Dictionary<string, int>();
            foreach (string id in ids)
                numbers.TryAdd(id, numbers.Count + 1);
            byte[] body = Encoding.UTF8.GetBytes("[" + string.Join(",", ids.Select(id => numbers[id])) + "]");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
