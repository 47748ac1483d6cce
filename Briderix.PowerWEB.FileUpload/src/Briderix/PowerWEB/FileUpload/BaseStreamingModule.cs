/*
 * 011's copy of 008's BaseStreamingModule, under this library's namespace; it reaches the worker
 * request the way both .NET and Mono allow.
 */
using System;
using System.Web;
using System.IO;
using System.Reflection;

namespace Briderix.PowerWEB.FileUpload
{
    /// <summary>
    /// Abstract base for derived modules: on each request it takes the worker request, then offers
    /// helpers that pull the body in chunks into PendingData, search it for byte patterns and cut
    /// parts off its front, and finally hand the bytes written to CaptureStream back to the host as
    /// the request body.
    /// </summary>
    public abstract class BaseStreamingModule : IHttpModule
    {
        /// <summary>
        /// ReadMoreBody asks for at most this many bytes per call; the last read is shortened to
        /// what remains of contentLength.
        /// </summary>
        protected internal const long ChunkSize = 8192;	//size of the chunks read from the HTTP request
        /// <summary>
        /// Holds "--" plus the boundary parameter after SetBoundary, or the first line of a chunk
        /// after ExtractBoundary.
        /// </summary>
        protected internal byte[] Boundary;				//multipart boundary of the HTTP request
        /// <summary>
        /// Bytes received but not yet cut off; ReadMoreBody appends at the end, while ExtractPart,
        /// ReadUntil and ConsumeBytes remove from the front, each time into a new array.
        /// </summary>
        protected internal byte[] PendingData;				//contains the bulk of the HTTP request
        protected internal byte[] LineBreak = new byte[] { 13, 10 };		//value used to indicate line termination "\r\n"
        protected internal byte[] HeaderEnd = new byte[] { 13, 10, 13, 10 };//value used to indicate end of HTTP request headers value
        protected internal long contentLength = 0;		//length of HTTP request body
        protected internal long bytesReceived = 0;		//length of HTTP request that has been read
        protected internal long bytesConsumed = 0;	//length of HTTP request that has been processed
        protected internal long bytesWritten = 0;
        /// <summary>
        /// Whatever is written here through CaptureWriter becomes the body that
        /// InjectPreloadedContent gives back to the host.
        /// </summary>
        protected internal MemoryStream CaptureStream;
        protected internal BinaryWriter CaptureWriter;
        protected internal HttpWorkerRequest workerRequest;
        protected internal HttpApplication application;
        protected internal bool IsComplete;
        protected internal string StatusText;

        void IHttpModule.Dispose()
        {

        }
        void IHttpModule.Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }
        /// <summary>
        /// Must run before the other helpers, which use workerRequest and CaptureWriter; it is
        /// virtual so derived modules can extend it.
        /// </summary>
        protected virtual void context_BeginRequest(object sender, EventArgs args)
        {
            this.application = (HttpApplication)sender;
            this.CaptureStream = new MemoryStream();
            this.CaptureWriter = new BinaryWriter(this.CaptureStream);
            // Mono keeps the worker request in a field; the service lookup works on both runtimes.
            this.workerRequest = (HttpWorkerRequest)((IServiceProvider)application.Context).GetService(typeof(HttpWorkerRequest));
        }
        /// <summary>
        /// Starts from the part of the body the host has already read; later ReadMoreBody calls
        /// continue after it. long.Parse throws if the Content-Length header is absent.
        /// </summary>
        protected virtual void ProcessPreloadedData()
        {
            this.PendingData = this.workerRequest.GetPreloadedEntityBody();

            this.contentLength = long.Parse(this.workerRequest.GetKnownRequestHeader(HttpWorkerRequest.HeaderContentLength));
            string contentType = this.workerRequest.GetKnownRequestHeader(HttpWorkerRequest.HeaderContentType);
            this.SetBoundary(contentType);

            // An empty array stands in for a missing preloaded body so that later Length checks
            // and copies work.
            if (this.PendingData == null)
            {
                this.PendingData = new byte[0];
                this.bytesReceived = 0;
                return;
            }
            this.bytesReceived = this.PendingData.Length;
        }
        /// <summary>
        /// Returns the bytes before the first boundary and leaves PendingData starting at the
        /// boundary itself: with PendingData "ab--X..." and Boundary "--X" it returns "ab" and
        /// keeps "--X...". If the body ends with no boundary it returns null and PendingData keeps
        /// everything read; bytesConsumed is not changed.
        /// </summary>
        protected internal byte[] ExtractPart()
        {
            long eolIndex = this.IndexOfBytes(this.PendingData, this.Boundary, 0);

            while (eolIndex == -1)
            {
                long available = this.ReadMoreBody();
                if (available == 0) break;
                eolIndex = this.IndexOfBytes(this.PendingData, this.Boundary, 0);
            }
            if (eolIndex != -1)
            {
                byte[] returnBytes = new byte[eolIndex];
                Array.Copy(this.PendingData, returnBytes, returnBytes.Length);
                // The remainder includes the boundary, so the next search finds it again at index
                // 0.
                byte[] newBufferToParse = new byte[this.PendingData.Length - eolIndex];
                Array.Copy(this.PendingData, eolIndex, newBufferToParse, 0, newBufferToParse.Length);
                this.PendingData = newBufferToParse;
                return returnBytes;
            }
            return null;
        }
        /// <summary>
        /// Drops the first bytes bytes and counts them: with 10 pending and bytes 4, six remain and
        /// bytesConsumed grows by 4.
        /// </summary>
        protected internal void ConsumeBytes(int bytes)
        {
            if (this.PendingData.Length > bytes)
            {
                long newlen = 0;
                newlen = this.PendingData.Length - bytes;
                byte[] newBuffer = new byte[newlen];
                System.Buffer.BlockCopy(this.PendingData, bytes, newBuffer, 0, newBuffer.Length);
                this.PendingData = newBuffer;
                this.bytesConsumed += bytes;
            }
            else
            {
                // More than is pending: all of it is consumed.
                this.bytesConsumed += this.PendingData.Length;
                this.PendingData = new byte[0];
            }
        }
        /// <summary>
        /// When either input is null or empty the other is returned as is, not copied, and two null
        /// inputs give null.
        /// </summary>
        protected internal byte[] Concatenate(byte[] first, byte[] second)
        {
            if (first == null || first.Length == 0)
            {
                return second;
            }
            if (second == null || second.Length == 0)
            {
                return first;
            }

            byte[] joined = new byte[first.Length + second.Length];
            System.Buffer.BlockCopy(first, 0, joined, 0, first.Length);
            System.Buffer.BlockCopy(second, 0, joined, first.Length, second.Length);
            return joined;
        }
        /// <summary>
        /// Like ExtractPart, but the returned bytes are added to bytesConsumed. If the body ends
        /// with no match, the pending bytes are written to CaptureWriter and null is returned.
        /// </summary>
        protected internal byte[] ReadUntil(byte[] boundary)
        {
            byte[] result = null;
            long pos = this.IndexOfBytes(this.PendingData, boundary, 0);

            while (pos == -1)
            {
                long len = this.ReadMoreBody();

                // Searching before the length check lets a match inside the final chunk still be
                // found.
                pos = this.IndexOfBytes(this.PendingData, boundary, 0);

                if (len == 0)
                {
                    //end of stream, all data will be kept as file data
                    if (this.PendingData.Length > 0 && this.CaptureWriter != null)
                    {
                        this.CaptureWriter.Write(this.PendingData);
                    }
                    break;
                }
            }

            if (pos != -1)
            {
                result = new byte[pos];
                this.bytesConsumed += result.Length;
                Array.Copy(this.PendingData, result, result.Length);

                // Keep the rest for the next read.
                byte[] remainingData = new byte[this.PendingData.Length - pos];
                Array.Copy(this.PendingData, pos, remainingData, 0, remainingData.Length);
                this.PendingData = remainingData;
            }
            return result;
        }
        /// <summary>
        /// Returns the number of bytes appended, or 0 once contentLength is reached or the client
        /// is gone. With contentLength 20000 and 16384 received, the remainder 3616 is below 8192,
        /// so a 3616-byte buffer is read.
        /// </summary>
        protected internal long ReadMoreBody()
        {
            //need more data to find which parameter/file it is
            if (this.bytesReceived < this.contentLength)
            {
                long chunkSize = BaseStreamingModule.ChunkSize;
                long remainder = this.contentLength - this.bytesReceived;

                if (remainder < BaseStreamingModule.ChunkSize)
                {
                    chunkSize = remainder;
                }
                byte[] buffer = new byte[chunkSize];

                int len = 0;
                // Reads again while the client is connected until a read returns bytes; a
                // disconnect leaves len at 0.
                while (this.workerRequest.IsClientConnected())
                {
                    len = this.workerRequest.ReadEntityBody(buffer, buffer.Length);
                    if (len > 0)
                    {
                        break;
                    }
                }

                if (len > 0)
                {
                    byte[] temp = new byte[this.PendingData.Length + len];
                    if (this.PendingData.Length > 0)
                    {
                        Buffer.BlockCopy(this.PendingData, 0, temp, 0, this.PendingData.Length);
                    }
                    Buffer.BlockCopy(buffer, 0, temp, this.PendingData.Length, len);

                    this.PendingData = temp;
                    this.bytesReceived += len;
                    return len;
                }
            }
            return 0;
        }
        protected internal string FindAttributeValue(string line, string token)
        {
            return this.FindAttributeValue(System.Text.Encoding.UTF8.GetBytes(line), token);
        }
        /// <summary>
        /// Finds the first token=" in the line and returns the text up to the next quote: token
        /// "name" in `name="f1"` gives "f1". The search is a plain byte match, so the pattern also
        /// matches inside a longer key such as filename.
        /// </summary>
        protected internal string FindAttributeValue(byte[] line, string token)
        {
            byte[] searchTerm = System.Text.Encoding.UTF8.GetBytes(token + "=\"");
            int keyBegin = (int)this.IndexOfBytes(line, searchTerm, 0);

            if (keyBegin == -1)
            {
                return null;
            }
            // Moves past the opening quote to the first character of the value.
            keyBegin += searchTerm.Length;
            int keyEnd = (int)this.IndexOfText(line, "\"", keyBegin);
            // A value with no closing quote runs to the end of the line.
            if (keyEnd == -1)
            {
                keyEnd = line.Length;
            }

            return System.Text.Encoding.UTF8.GetString(line, keyBegin, keyEnd - keyBegin);
        }
        /// <summary>
        /// 13 is the length of "Content-Type:", so the text after the colon up to CRLF is returned
        /// trimmed: "Content-Type: image/png\r\n" gives "image/png". The match is case-sensitive.
        /// </summary>
        protected internal string GetContentType(byte[] line)
        {
            int startPos = (int)this.IndexOfText(line, "Content-Type:", 0);
            if (startPos != -1)
            {
                int endPos = (int)this.IndexOfBytes(line, this.LineBreak, startPos);
                if (endPos == -1)
                {
                    endPos = line.Length;
                }
                return System.Text.Encoding.UTF8.GetString(line, startPos + 13, endPos - (startPos + 13)).Trim();
            }
            return null;
        }
        /// <summary>
        /// A null or empty search text gives -1 without scanning.
        /// </summary>
        protected internal long IndexOfText(byte[] buffer, string search, long offset)
        {
            if (search != null && search.Length > 0)
            {
                byte[] searchBytes = System.Text.Encoding.UTF8.GetBytes(search);
                return IndexOfBytes(buffer, searchBytes, offset);
            }
            return -1;
        }
        /// <summary>
        /// Plain scan from offset that returns the first matching index or -1. An empty search on a
        /// non-empty buffer matches at offset.
        /// </summary>
        protected internal long IndexOfBytes(byte[] buffer, byte[] search, long offset)
        {
            if (buffer.Length == 0 || buffer.Length < search.Length)
            {
                return -1;
            }
            long offset2 = -1;
            for (long i = offset; i <= buffer.Length - search.Length; i++)
            {
                bool matchFound = true;
                for (int x = 0; x < search.Length; x++)
                {
                    if (search[x] != buffer[i + x])
                    {
                        matchFound = false;
                        break;
                    }
                }
                if (matchFound)
                {
                    offset2 = i;
                    break;
                }
            }
            return offset2;
        }

        /// <summary>
        /// The boundary is taken as the bytes before the first CRLF of the chunk, so "--abc\r\n..."
        /// gives "--abc", the same form SetBoundary builds.
        /// </summary>
        protected internal void ExtractBoundary(byte[] datachunk)
        {
            long pos1stLine = this.IndexOfBytes(datachunk, this.LineBreak, (long)0);
            this.Boundary = new byte[pos1stLine];
            Array.Copy(datachunk, this.Boundary, this.Boundary.Length);
        }
        /// <summary>
        /// From "multipart/form-data; boundary=abc" this gives the bytes of "--abc"; the two bytes
        /// 45 are the ASCII hyphens that precede each boundary line in the body.
        /// </summary>
        protected internal void SetBoundary(string content)
        {
            // The value of the boundary parameter, without quotes or the parameters after it; none
            // gives an empty one.
            int start = content.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            // 9 is the length of "boundary=", matched without regard to case.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(start == -1 ? "" : content.Substring(start + 9).Split(';')[0].Trim().Trim('"'));
            this.Boundary = new byte[buffer.Length + 2];
            byte[] tempArray = new byte[2];
            tempArray[0] = 45;
            tempArray[1] = 45;
            Array.Copy(tempArray, 0, this.Boundary, 0, 2);
            Array.Copy(buffer, 0, this.Boundary, 2, this.Boundary.Length - 2);
        }
        /// <summary>
        /// Walks up the worker request's type to one of three known host types and sets their
        /// non-public fields to the captured bytes and length; with no worker request or no known
        /// type nothing changes. GetField returns null if a field name is not found, and SetValue
        /// then throws.
        /// </summary>
        protected internal void InjectPreloadedContent()
        {
            if (this.workerRequest == null)
            {
                return;
            }
            byte[] buffer = this.CaptureStream.ToArray();

            BindingFlags fieldFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            Type type = workerRequest.GetType();
            // The search stops at the first known type in the chain, or at null after Object.
            while (type != null && type.FullName != "System.Web.Hosting.ISAPIWorkerRequest" && type.FullName != "Microsoft.VisualStudio.WebHost.Request" && type.FullName != "Mono.WebServer.MonoWorkerRequest")
            {
                type = type.BaseType;
            }
            if (type == null)
            {
                return;
            }
            int len = buffer.Length;
            // Both length fields get the captured size, and the preloaded content is the captured
            // buffer.
            if (type.FullName == "System.Web.Hosting.ISAPIWorkerRequest")
            {
                type.GetField("_contentAvailLength", fieldFlags).SetValue(workerRequest, len);
                type.GetField("_contentTotalLength", fieldFlags).SetValue(workerRequest, len);
                type.GetField("_preloadedContent", fieldFlags).SetValue(workerRequest, buffer);
                type.GetField("_preloadedContentRead", fieldFlags).SetValue(workerRequest, true);
            }
            else if (type.FullName == "Microsoft.VisualStudio.WebHost.Request")
            {
                type.GetField("_contentLength", fieldFlags).SetValue(workerRequest, len);
                type.GetField("_preloadedContent", fieldFlags).SetValue(workerRequest, buffer);
                type.GetField("_preloadedContentLength", fieldFlags).SetValue(workerRequest, len);
            }
            else if (type.FullName == "Mono.WebServer.MonoWorkerRequest")
            {
                // Mono's worker requests keep no body of their own: the request reads its input
                // stream once, from the host, unless it has one already.
                type = typeof(HttpRequest);
                // For this host the fields are set on the application's current HttpRequest rather
                // than on the worker request.
                type.GetField("content_length", fieldFlags).SetValue(application.Request, len);
                // The stream is read-only, and publiclyVisible true lets its buffer be fetched
                // directly.
                type.GetField("input_stream", fieldFlags).SetValue(application.Request, new MemoryStream(buffer, 0, len, false, true));
            }
        }
    }
}
