/*
 * Downloads address-update files from a remote HTTP service and writes them under a local
 * directory. receiveAddr and receiveRetry check their arguments with paramCheck, build a query URL
 * and send it through sendRequest. They turn each failure into a numeric Result, copy the count
 * headers into a ReceiveDatas and hand the response stream to makeReceiveData. makeReceiveData
 * reads the body as a run of 100-byte headers, each followed by file content, and uses
 * simpleMakeDir, makeDir, isInsideDirectory and openWriter to decide where each file goes. The
 * setters for the target directory and date folders must be called before a receive call, because
 * every path is worked out from them while the stream is read.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace kr.go.ads.client
{
    /// <summary>
    /// One instance keeps the request and response stream of its latest call in fields, so each
    /// receive call replaces the state left by the previous one.
    /// </summary>
    public class ADSReceiver
    {
        /// <summary>
        /// Base address that both receive methods append their endpoint name to, which is why it
        /// ends with a slash.
        /// </summary>
        private readonly String url = "http://update.juso.go.kr/";
        /// <summary>
        /// Base output directory, given a trailing slash by setFilePath; it stays null until set,
        /// and getFilePath turns null into the empty string so paths resolve against the current
        /// directory.
        /// </summary>
        private String file_path;

        private Boolean createDateDir = false;
        /// <summary>
        /// Date subfolders stay off until setCreateDateDirectory enables them and replaces this
        /// pattern; with usingDate, MAKE_DATE picks each header's creation date and any other value
        /// picks its file date.
        /// </summary>
        private String DirDatePattern = ADSUtils.YYYYMMDD;

        // 날짜 계산을 요청일자로 할것인지 다운받은 실제 파일 안 날짜로 할것인지 선탥.
        private int usingDate = ADSUtils.FILE_DATE;

        /// <summary>
        /// Response body of the current call; read is the only reader, and every header and content
        /// chunk passes through it.
        /// </summary>
        private Stream inputStream;

        private HttpWebRequest httpRequest;

        /// <summary>
        /// 신규 주소정보 파일 다운로드
        /// </summary>
        /// <param name="app_key">승인키</param>
        /// <param name="date_gb">변동구분</param>
        /// <param name="cntc_cd">요청자료 구분코드</param>
        /// <param name="req_date">검색일자</param>
        /// <param name="req_date_to">검색일자 to</param>
        public ReceiveDatas receiveAddr(string app_key, string date_gb, string cntc_cd, string retry_in, string req_date, string req_date_to)
        {
            // Result ends as 0 on success; otherwise it holds paramCheck's code, -1 when no
            // request or response was obtained, the HTTP status when the server answered with an
            // error, or 2000 when the body stream could not be opened.
            int ret = 0;

            String req_info = url + "updateInfo.do";

            ReceiveDatas receiveData = new ReceiveDatas();

            // 파라미터 체크
            ret = paramCheck(receiveData, app_key, date_gb, cntc_cd, retry_in, req_date, req_date_to);

            // On a validation failure nothing is sent, and paramCheck has already stored the codes
            // in Result and ResCode.
            if (ret != 0)
            {
                return receiveData;
            }

            // Missing dates go out as empty req_dt and req_dt2 values.
            if (req_date == null) req_date = "";
            if (req_date_to == null) req_date_to = "";

            // Parameters are appended to the URL as they are, without encoding, and the POST
            // request carries no body.
            String query = "cntc_cd=" + cntc_cd + "&app_key=" + app_key + "&date_gb="
                    + date_gb + "&retry_in=" + retry_in + "&req_dt=" + req_date + "&req_dt2=" + req_date_to;

            // 전송
            req_info += "?" + query;

            try
            {
                // This only builds the request; no connection is made until GetResponse.
                httpRequest = sendRequest(req_info);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                receiveData.Result = -1;
                return receiveData;
            }

            HttpWebResponse objResponse;
            try
            {
                objResponse = (HttpWebResponse) httpRequest.GetResponse();
            }
            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                // An error status from the server arrives as a WebException that carries the
                // response, so its status code becomes Result; with no response, as on a
                // connection failure, Result is -1. The error response is closed to release its
                // connection.
                receiveData.Result = e.Response == null ? -1 : (int)((HttpWebResponse) e.Response).StatusCode;
                e.Response?.Close();
                return receiveData;
            }

            try
            {
                // 정상 응답이 아니면
                int statusCode = (int)objResponse.StatusCode;

                // GetResponse returns success statuses without throwing, so this catches a success
                // code other than 200, such as 204, before the body is parsed.
                if (statusCode != 200)
                {
                    receiveData.Result = statusCode;
                    objResponse.Close();
                    return receiveData;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                receiveData.Result = -1;
                return receiveData;
            }

            // 정상 응답이면 다음이 진행된다.
            int total_cnt = objResponse.GetResponseHeader("total_count") == null ? 0 : int.Parse(objResponse.GetResponseHeader("total_count"));
            int normal_cnt = objResponse.GetResponseHeader("normal_count") == null ? 0 : int.Parse(objResponse.GetResponseHeader("normal_count"));
            int retry_cnt = objResponse.GetResponseHeader("retry_count") == null ? 0 : int.Parse(objResponse.GetResponseHeader("retry_count"));
            String err_code = objResponse.GetResponseHeader("err_code");
            String approval_yn = objResponse.GetResponseHeader("approval_yn");

            // total_cnt, not the number of bytes received, decides how many entries
            // makeReceiveData reads; a missing total_count header yields an empty list.
            receiveData.ResTotalCnt = total_cnt;
            receiveData.ResNormalCnt = normal_cnt;
            receiveData.ResRetryCnt = retry_cnt;
            receiveData.ResCode = err_code;

            try
            {
                // 입력 스트림.
                setInputStream(objResponse.GetResponseStream());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // 2000 marks a body stream that could not be opened, kept apart from the -1 used
                // for request failures.
                receiveData.Result = 2000;
                objResponse.Close();
                return receiveData;
            }

            // 데이터를 만든다.
            makeReceiveData(receiveData, total_cnt, true);
            // The response is closed only after makeReceiveData has read the whole body from its
            // stream.
            objResponse.Close();
            return receiveData;
        }

        private void setInputStream(Stream inputStream)
        {
            this.inputStream = inputStream;
        }

        public ReceiveDatas receiveRetry(String app_key, String date_gb, String cntc_cd)
        {
            // Asks only for entries marked for retry: retry_in is always Y and no date range is
            // sent. Its failure codes differ from receiveAddr's: 2000 when no request or response
            // was obtained, -1 when the body stream could not be opened.
            int ret = 0;

            String req_info = url + "retryInfo.do";

            ReceiveDatas receiveData = new ReceiveDatas();
            ret = paramCheck(receiveData, app_key, date_gb, cntc_cd, "Y", null, null);

            if (ret != 0)
            {
                // Result becomes -1 here, replacing the code paramCheck set, while ResCode keeps
                // paramCheck's error code.
                receiveData.Result = ret;
                return receiveData;
            }

            String query = "cntc_cd=" + cntc_cd + "&app_key=" + app_key + "&date_gb="
            + date_gb + "&retry_in=Y";

            req_info += "?" + query;

            try
            {
                // 전송
                httpRequest = sendRequest(req_info);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                receiveData.Result = 2000;
                return receiveData;
            }

            // 정상 응답이 아니면
            if (httpRequest == null)
            {
                return null;
            }

            HttpWebResponse objResponse;
            try
            {
                objResponse = (HttpWebResponse)httpRequest.GetResponse();
            }
            catch (WebException e)
            {
                Console.WriteLine(e.Message);
                receiveData.Result = e.Response == null ? 2000 : (int)((HttpWebResponse)e.Response).StatusCode;
                e.Response?.Close();
                return receiveData;
            }

            // 정상 응답이면 다음이 진행된다.
            int total_cnt = objResponse.GetResponseHeader("total_count") == null ? 0 : int.Parse(objResponse.GetResponseHeader("total_count"));
            int normal_cnt = objResponse.GetResponseHeader("normal_count") == null ? 0 : int.Parse(objResponse.GetResponseHeader("normal_count"));
            int retry_cnt = objResponse.GetResponseHeader("retry_count") == null ? 0 : int.Parse(objResponse.GetResponseHeader("retry_count"));
            String err_code = objResponse.GetResponseHeader("err_code");
            String approval_yn = objResponse.GetResponseHeader("approval_yn");

            receiveData.ResTotalCnt = total_cnt;
            receiveData.ResNormalCnt = normal_cnt;
            receiveData.ResRetryCnt = retry_cnt;
            receiveData.ResCode = err_code;

            try
            {
                // 입력 스트림
                setInputStream(objResponse.GetResponseStream());
            }
            catch (Exception)
            {
                receiveData.Result = -1;
                objResponse.Close();
                return receiveData;
            }
            // 데이터를 만든다.
            makeReceiveData(receiveData, total_cnt, true);
            objResponse.Close();
            return receiveData;
        }


        private int paramCheck(ReceiveDatas receiveData, String app_key, String date_gb, String cntc_cd, String retry_in, String req_date, String req_date_to)
        {
            // Copies every argument into receiveData first, so even a rejected call reports what
            // was asked. The checks do not stop early, so when several fail the last one's codes
            // win: a null app_key with a five-character cntc_cd ends with Result 1002 and ResCode
            // E1002. Returns -1 if any check fails and 0 otherwise; retry_in and the dates are not
            // checked.
            int ret = 0;

            receiveData.ReqAppKey = app_key;
            receiveData.ReqCntc = cntc_cd;
            receiveData.ReqDateGb = date_gb;
            receiveData.ReqRetryIn = retry_in;
            receiveData.ReqDt = req_date;
            receiveData.ReqDtTo = req_date_to;
            receiveData.Result = 0;

            if (app_key == null)
            {
                receiveData.Result = 1;
                receiveData.ResCode = "E0001";
                ret = -1;
            }

            // date_gb must be exactly D, M, T or W; null and empty are rejected.
            if (date_gb == null || "".Equals(date_gb) || (!"D".Equals(date_gb) && !"M".Equals(date_gb) && !"T".Equals(date_gb) && !"W".Equals(date_gb)))
            {
                receiveData.Result = 1006;
                receiveData.ResCode = "E1006";
                ret = -1;
            }

            // cntc_cd must be exactly six characters long.
            if (cntc_cd == null || "".Equals(cntc_cd) || cntc_cd.Length != 6)
            {
                receiveData.Result = 1002;
                receiveData.ResCode = "E1002";
                ret = -1;
            }

            return ret;
        }

        private  HttpWebRequest sendRequest(String req_info)
        {
            // WebRequest.Create throws for a malformed address, and both callers catch that.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(req_info);           
            request.Method = "POST";
            
            return request;
        }


        public void setFilePath(String filePath)
        {
            // The trailing slash lets file names and date folders be appended directly; filePath
            // must not be null, since EndsWith is called on it.
            if (filePath.EndsWith("/"))
            {
                this.file_path = filePath;
            }
            else
            {
                this.file_path = filePath + "/";
            }
        }


        private String getFilePath()
        {
            if (file_path == null)
            {
                file_path = "";
            }
            return file_path;
        }


        private void makeReceiveData(ReceiveDatas receiveData, int total_cnt, Boolean sizeZeroMake)
        {
            // Reads total_cnt entries from inputStream in strict sequence: a 100-byte header, then
            // FileSize content bytes. Every content byte must be consumed, even for a file that is
            // not written to disk, or the next header would be read from the middle of file data.
            // With sizeZeroMake true, zero-size entries also get an empty file; both callers pass
            // true.
            BinaryWriter writer = null;

            for (int i = 0; i < total_cnt; i++)
            {

                byte[] header = new byte[100];

                // 헤더 100 bytes 읽기
                read(header);

                // 헤더 파일 트림
                String headerTrim = Encoding.UTF8.GetString(header, 0, header.Length);

                ReceiveData data = new ReceiveData();

                // Header fields by character offset: a 2-character length, an 8-character file
                // date at 2, a 50-character space-padded name at 10, a 10-digit size at 60, a
                // 5-character result code at 70, a 6-character code at 75, a 1-character retry
                // flag at 81 and an 8-character creation date at 82; the last 10 characters are
                // not read.
                int file_date_length = int.Parse(headerTrim.Substring(0, 2));
                String file_date = headerTrim.Substring(2, 8);
                String file_name = headerTrim.Substring(10, 50).Trim();
                String file_size_str = headerTrim.Substring(60, 10);
                int file_size = int.Parse(file_size_str);
                String res_code = headerTrim.Substring(70, 5);
                String cn_txt = headerTrim.Substring(75, 6);
                String retry_yn = headerTrim.Substring(81, 1);
                String create_date = headerTrim.Substring(82, 8);

                data.FileDate = file_date;
                data.FileName = file_name;
                data.FileSize = file_size;
                data.CntcCode = cn_txt;
                data.CreateDate = create_date;
                data.ResCode = res_code;
                data.RetryYn = retry_yn;
                // FilePath starts as the base directory; openWriter replaces it with the full file
                // path only when the file is created.
                data.FilePath = getFilePath();

                // The record is added before any content is handled, so entries with an empty name
                // or zero size still appear in the list.
                receiveData.Add(data);

                // Content is copied in chunks of at most 1024 bytes; a smaller file gets a buffer
                // of exactly its size.
                long restCount = (file_size <= 1024) ? file_size : 1024;
                byte[] resultData = new byte[restCount];

                // An entry with an empty name has no file to write, and none of its content bytes
                // are read.
                if (file_name.Equals(""))
                {
                    continue;
                }
                else
                {
                    String parentDir = simpleMakeDir(create_date, file_date);
                    // GetFullPath resolves any .. or rooted parts of the name taken from the
                    // header, and isInsideDirectory compares the result with the target folder.
                    String fileFullName = Path.GetFullPath(parentDir + file_name);
                    Boolean insideDir = isInsideDirectory(parentDir, fileFullName);
                    if (sizeZeroMake)
                    {
                        writer = openWriter(data, fileFullName, insideDir);
                        // A zero-size entry still gets an empty file before the loop moves on.
                        if (file_size == 0)
                        {
                            writer.Close();
                            continue; // 사이즈가 0이면 기록하지 않는다.
                        }
                    }
                    else if (sizeZeroMake == false && file_size == 0)
                    {
                        continue;
                    }
                    else
                    {
                        writer = openWriter(data, fileFullName, insideDir);
                    }

                    int len = 0;
                    // Trace for a 2500-byte file: reads of 1024 and 1024 leave 452, so the buffer
                    // shrinks to 452; the next read takes those 452 bytes and the buffer shrinks
                    // to 0; a read into an empty buffer returns 0 and ends the loop. The shrinking
                    // keeps the last read from taking bytes of the next header.
                    while ((len = read(resultData)) > 0)
                    {
                        file_size -= len;
                        writer.Write(resultData, 0, len);
                        writer.Flush();
                        if (file_size < resultData.Length)
                        {
                            resultData = new byte[file_size];
                        }
                    }
                    writer.Close();
                }
            }
        }


        private BinaryWriter openWriter(ReceiveData data, String fileFullName, Boolean insideDir)
        {
            // A path outside the target folder gets a writer over Stream.Null, which discards
            // writes, so the caller still drains the content unchanged and data.FilePath keeps the
            // base directory.
            if (!insideDir)
            {
                return new BinaryWriter(Stream.Null);
            }
            BinaryWriter fileWriter = new BinaryWriter(File.Create(fileFullName));
            data.FilePath = fileFullName;
            return fileWriter;
        }

        private Boolean isInsideDirectory(String dir, String fullPath)
        {
            // An empty dir means the current directory. The separator appended to the base stops a
            // sibling such as /out2/a from matching base /out, because the prefix tested is /out/.
            // Case is ignored in the comparison.
            String baseDir = Path.GetFullPath(dir.Length == 0 ? "." : dir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private String simpleMakeDir(String make_date, String file_date)
        {
            // Without date folders every file goes straight into the base directory; with them,
            // the chosen header date is formatted through the configured pattern and passed to
            // makeDir.
            String parentFilePath = getFilePath();

            if (getCreateDateDirectory())
            {
                if (getUsingDate() == ADSUtils.MAKE_DATE)
                {
                    parentFilePath = makeDir(ADSUtils.repalceDateFormat(make_date, getDatePattern()));
                }
                else
                {
                    parentFilePath = makeDir(ADSUtils.repalceDateFormat(file_date, getDatePattern()));
                }
            }
            return parentFilePath;
        }

        private String makeDir(String dir_path)
        {
            // Joins the formatted date under the base directory and creates that folder only if it
            // resolves inside the base; otherwise, or when creation throws, the base directory
            // itself is used. The result always ends with a slash so a file name can be appended.
            String parentFilePath = "";

            try
            {
                String dirPath = getFilePath() + "/" + dir_path;
                if (isInsideDirectory(getFilePath() + "/", Path.GetFullPath(dirPath)))
                {
                    Directory.CreateDirectory(dirPath);
                    parentFilePath = dirPath;
                }
                else
                {
                    parentFilePath = getFilePath();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                parentFilePath = getFilePath();
            }

            if (!parentFilePath.EndsWith("/"))
            {
                parentFilePath += "/";
            }
            return parentFilePath;
        }


        private int read(byte[] data)
        {
            return read(data, 0, data.Length);
        }

        /// <summary>
        /// Keeps reading until length bytes arrive or the attempt budget runs out. n_total_running
        /// grows by 10 up to 1000, which gives 100 attempts with a 10 ms pause after each
        /// incomplete one, about one second. Returns the count actually read, which can be less
        /// than length; at end of stream each attempt returns 0, so the call waits out the full
        /// budget, and a length of 0 returns 0 at once.
        /// </summary>
        private int read(byte[] data, int offset, int length)
        {
            int n_total_read = 0;
            int n_read_current = 0;
            int n_total_running = 0;
            int n_total_limit = 1000;

            while ((n_total_running += 10) <= n_total_limit)
            {
                // Reads into the unfilled tail so partial reads add up in place.
                n_read_current = inputStream.Read(data, offset + n_total_read, length - n_total_read);
                if (n_read_current > 0)
                {
                    n_total_read += n_read_current;
                }
                if (n_total_read >= length)
                {
                    break;
                }
                try
                {
                    System.Threading.Thread.Sleep(10);
                }
                catch (Exception)
                {
                }
            }

            return n_total_read;
        }

        private String getDatePattern()
        {
            return this.DirDatePattern;
        }

        public void setCreateDateDirectory(String datePattern)
        {
            // Nothing here turns date folders off again; the pattern is passed to
            // ADSUtils.repalceDateFormat for every file.
            createDateDir = true;
            this.DirDatePattern = datePattern;

        }

        private Boolean getCreateDateDirectory()
        {
            return this.createDateDir;
        }

        public void setUsingDate(int usingDatePattern)
        {
            // Expects ADSUtils.MAKE_DATE or FILE_DATE; any value other than MAKE_DATE behaves as
            // FILE_DATE.
            this.usingDate = usingDatePattern;
        }

        private int getUsingDate()
        {
            return this.usingDate;
        }


    }
}
