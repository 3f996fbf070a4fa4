// Stand-in for the update server named in ADSReceiver's url, which cannot be reached from here.
// Callers reach it as an HTTP proxy. It serves updateInfo.do and retryInfo.do from a data folder:
//   <data>/<cntc_cd>/<date_gb>/<YYYYMMDD>/<file>        a file of that date (retry flag N)
//   <data>/<cntc_cd>/<date_gb>/<YYYYMMDD>/retry/<file>  a re-issued file of that date (retry flag Y)
// A file's create date is its last-write date. Each file goes out as the 100-byte header that
// ADSReceiver.makeReceiveData parses, then its bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace kr.go.ads.stubs
{
    public class UpdateServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly String dataPath;
        private readonly String appKey;

        public UpdateServer(int port, String dataPath, String appKey)
        {
            this.dataPath = dataPath;
            this.appKey = appKey;
            listener.Prefixes.Add("http://+:" + port + "/");
        }

        public static void Main(String[] args)
        {
            UpdateServer server = new UpdateServer(int.Parse(args[0]), args[1], args[2]);
            server.start();
            Console.WriteLine("Update server stand-in on port " + args[0] + ", serving " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void stop()
        {
            listener.Close();
        }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            String path = request.Url.AbsolutePath;
            String cntc_cd = request.QueryString["cntc_cd"] ?? "";
            String date_gb = request.QueryString["date_gb"] ?? "";
            String from = request.QueryString["req_dt"] ?? "";
            String to = request.QueryString["req_dt2"] ?? "";
            Boolean retryOnly = path.EndsWith("/retryInfo.do");
            Boolean withRetry = retryOnly || "Y".Equals(request.QueryString["retry_in"]);
            if (!retryOnly && !path.EndsWith("/updateInfo.do"))
            {
                response.StatusCode = 404;
                return;
            }

            List<String[]> files = new List<String[]>();
            String approval_yn = "N";
            String err_code = "E0001";
            if (appKey.Equals(request.QueryString["app_key"]))
            {
                approval_yn = "Y";
                String dir = Path.Combine(dataPath, cntc_cd, date_gb);
                String[] dates = Directory.Exists(dir) ? Directory.GetDirectories(dir) : new String[0];
                foreach (String dateDir in dates.OrderBy(d => Path.GetFileName(d), StringComparer.Ordinal))
                {
                    String date = Path.GetFileName(dateDir);
                    if (!retryOnly && ((from.Length > 0 && String.CompareOrdinal(date, from) < 0)
                        || (to.Length > 0 && String.CompareOrdinal(date, to) > 0)))
                    {
                        continue;
                    }
                    if (!retryOnly)
                    {
                        addFiles(files, dateDir, date, "N");
                    }
                    if (withRetry)
                    {
                        addFiles(files, Path.Combine(dateDir, "retry"), date, "Y");
                    }
                }
                err_code = files.Count == 0 ? "P1000" : "P0000";
            }

            int retry_cnt = files.Count(f => f[2] == "Y");
            response.AddHeader("total_count", files.Count.ToString());
            response.AddHeader("normal_count", (files.Count - retry_cnt).ToString());
            response.AddHeader("retry_count", retry_cnt.ToString());
            response.AddHeader("err_code", err_code);
            response.AddHeader("approval_yn", approval_yn);

            MemoryStream body = new MemoryStream();
            foreach (String[] file in files)
            {
                byte[] content = File.ReadAllBytes(file[0]);
                String header = "08" + file[1] + Path.GetFileName(file[0]).PadRight(50)
                    + content.Length.ToString("D10") + "P0000" + cntc_cd + file[2]
                    + File.GetLastWriteTime(file[0]).ToString("yyyyMMdd");
                body.Write(Encoding.UTF8.GetBytes(header.PadRight(100)));
                body.Write(content);
            }
            response.ContentLength64 = body.Length;
            body.WriteTo(response.OutputStream);
        }

        // Each entry: the file's path, its date and its retry flag.
        private static void addFiles(List<String[]> files, String dir, String date, String retry_yn)
        {
            if (!Directory.Exists(dir))
            {
                return;
            }
            foreach (String file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                files.Add(new String[] { file, date, retry_yn });
            }
        }
    }
}
