/*
 * Provides blocking HTTP GET and POST helpers and an allocator that asks a server for integer ids
 * and caches them per table. GetInternalId checks the in-memory cache, sends all ids in batches of
 * 100 through HttpPost when any id is missing, then records the results and sets a change flag.
 * Load fills the cache from internal.json, and Save writes it back only when that flag is set;
 * ExportToolUtils.Load and Save call these at the ends of a run.
 */
using NPOI.SS.Formula.PTG;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace ExcelConfigExport
{
    public class HttpUtils
    {
        const string FileName = "../../internal.json";

        static long MaxResponseContentBufferSize = 256000;
        static string DefaultUserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/36.0.1985.143 Safari/537.36";
        /// <summary>
        /// Table name mapped to a map from id string to the server-issued internal id.
        /// </summary>
        static Dictionary<string, Dictionary<string, int>> _internalIdMap = new Dictionary<string, Dictionary<string, int>>();
        static bool change = false;


        /// <summary>
        /// Unlike the ExportToolUtils loaders, this runs on any OS.
        /// </summary>
        public static void Load()
        {
            if (!File.Exists(FileName))
            {
                return;
            }
            Console.WriteLine("正在加载internalId 缓存................................");
            string json = File.ReadAllText(FileName);
            _internalIdMap = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, int>>>(json);
            Console.WriteLine("加载internalId 缓存完毕................................");
        }

        public static void Save()
        {
            if (!change)
                return;
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            string curJsonInfo = System.Text.Json.JsonSerializer.Serialize(_internalIdMap, options);
            File.WriteAllText(FileName, curJsonInfo);
        }

        /// <summary>
        /// Creates a client for this one call and disposes it afterwards.
        /// </summary>
        public static string HttpGet(string url, out bool exception, Dictionary<string, string> httpHeaders)
        {
            using (var httpClient = new HttpClient())
            {
                return HttpGet(httpClient, url, out exception, httpHeaders);
            }
        }

        public static string HttpGet(HttpClient httpClient, string url, out bool exception, Dictionary<string, string> httpHeaders)
        {
            exception = false;

            // This is a process-wide setting, reassigned on every call.
            System.Net.ServicePointManager.DefaultConnectionLimit = 500;
            try
            {
                TraceLog.Trace("HttpUtils.HttpGet url:{0}", url);

                httpClient.MaxResponseContentBufferSize = MaxResponseContentBufferSize;
                // Headers go into DefaultRequestHeaders, so they travel with every request sent
                // through this client.
                httpClient.DefaultRequestHeaders.Add("user-agent", DefaultUserAgent);
                if (httpHeaders != null)
                {
                    foreach (var httpHeader in httpHeaders)
                    {
                        httpClient.DefaultRequestHeaders.Add(httpHeader.Key, httpHeader.Value);
                    }
                }
                httpClient.Timeout = TimeSpan.FromSeconds(6);

                // .Result blocks the thread; a timeout or network failure raises an exception,
                // caught below.
                HttpResponseMessage response = httpClient.GetAsync(new Uri(url)).Result;
                String json = response.Content.ReadAsStringAsync().Result;

                TraceLog.Trace("HttpUtils.HttpGet res code {0}, msg {1}", response.StatusCode, String.IsNullOrEmpty(json) ? "null" : json);

                // A non-success status returns null with exception false, while a thrown exception
                // returns null with exception true, so callers can tell the two apart.
                return response.IsSuccessStatusCode ? json : null;
            }
            catch (Exception e)
            {
                exception = true;
            }
            return null;
        }

        /// <summary>
        /// Entries of headerList are sent as request headers, content may be null, and the timeout
        /// is 2 seconds; the finally block disposes the client on every path.
        /// </summary>
        public static string HttpPost(string url, HttpContent content, List<KeyValuePair<string, string>> headerList, out bool exception)
        {
            exception = false;
            HttpClient httpClient = null;

            System.Net.ServicePointManager.DefaultConnectionLimit = 500;
            try
            {
                TraceLog.Trace("HttpUtils.HttpPost url:{0}", url);
                httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = MaxResponseContentBufferSize;
                httpClient.Timeout = TimeSpan.FromSeconds(2);
                if (headerList != null)
                {
                    foreach (var headerPair in headerList)
                    {
                        httpClient.DefaultRequestHeaders.Add(headerPair.Key, headerPair.Value);
                    }
                }

                HttpResponseMessage response = httpClient.PostAsync(new Uri(url), content).Result;
                String json = response.Content.ReadAsStringAsync().Result;

                TraceLog.Trace("HttpUtils.HttpPost res code {0}, msg {1}", response.StatusCode, String.IsNullOrEmpty(json) ? "null" : json);

                return response.IsSuccessStatusCode ? json : null;
            }
            catch (Exception e)
            {
                exception = true;
            }
            finally
            {
                if (httpClient != null)
                {
                    httpClient.Dispose();
                }
            }
            return null;
        }


        public static List<int> GetInternalId(string tableName, List<string> ids)
        {
            int pos = 0;
            List<int> results = new List<int>();
            if (ids.Count == 0)
                return results;
            // A cache hit needs every id present; if any one is missing, the whole list is
            // requested again.
            bool isHave = _internalIdMap.ContainsKey(tableName);
            List<int> cacheId = new List<int>();
            if (isHave)
            {
                var details = _internalIdMap[tableName];
                foreach (var id in ids)
                {
                    if (details.TryGetValue(id, out int internalId))
                    {
                        cacheId.Add(internalId);
                    }
                    isHave = isHave && details.ContainsKey(id);
                }
            }
            if (isHave)
                return cacheId;
            // pos is the index of the next unsent id. Example: 250 ids go out as 100, 100 and 50,
            // and the loop ends once pos reaches 250.
            while (true)
            {
                List<KeyValuePair<string, string>> postParams = new List<KeyValuePair<string, string>>();
                postParams.Add(new KeyValuePair<string, string>("tableName", tableName));
                List<string> curId = new List<string>();
                for (int i = 0; i < ids.Count; i++)
                {
                    if (i < pos)
                    {
                        continue;
                    }
                    if (curId.Count == 100)
                    {
                        break;
                    }
                    pos++;
                    curId.Add(ids[i]);
                }
                // The table name and the comma-joined ids go to HttpPost as request headers, with
                // a null body.
                postParams.Add(new KeyValuePair<string, string>("ids", string.Join(",", curId.ToArray())));

                string url = XExportXmlCfg.InternalURL;
                string res = HttpUtils.HttpPost(url, null, postParams, out bool isException);
                // A null or empty response, from a failed status or an exception, throws at once;
                // there is no retry.
                if (string.IsNullOrEmpty(res))
                {
                    throw new Exception("无法申请Internal Id，请检查网络");
                }

                // The body is parsed by stripping brackets and splitting on commas, so "[7,8,9]"
                // yields 7, 8 and 9; int.Parse throws on anything else.
                res = res.Replace("[", "").Replace("]", "");
                string[] list = res.Split(",");
                foreach (string id in list)
                {
                    results.Add(int.Parse(id));
                }
                if (pos >= ids.Count)
                    break;
            }
            // The server must return exactly one id per requested id; ids are paired by position.
            if (ids.Count != results.Count)
            {
                throw new Exception("申请Internal Id，存在错误 tableName" + tableName);
            }

            if (!_internalIdMap.TryGetValue(tableName, out Dictionary<string, int> detailMap))
            {
                detailMap = new Dictionary<string, int>();
                _internalIdMap.Add(tableName, detailMap);
            }
            for (int i = 0; i < results.Count; i++)
            {
                // TryAdd keeps an existing cached mapping for an id, although the returned list
                // holds the server's new values.
                detailMap.TryAdd(ids[i], results[i]);
            }
            change = true;
            return results;
        }
    }
}
