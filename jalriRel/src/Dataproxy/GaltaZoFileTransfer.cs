/*
 * Sends a file or byte array to the server's "/uploads/do_upload" path as a multipart/form-data
 * POST, with the session cookies from DataStorage.Storage attached. UploadFileAsync builds options
 * through MakeOptions and hands them to Upload. Upload creates the request, records its state in
 * the static InProcDownloads map under the options' Id, and starts getting the request stream.
 * UploadCallback then writes one form field per Params pair, followed by the file part and the
 * closing boundary. Once the body is written, it completes the pending task and starts reading the
 * response, which AsyncReadCallback closes before invoking CallbackAction. The download and abort
 * paths use the same state map.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Net.Http;
using jalriRel.Dataproxy;
using System.Threading.Tasks;
using jalriRel.datamodel;
using PCLStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Net.Http.Headers;

namespace jalriRel.dataproxy
{
    public class GaltaZoFileTransfer
    {
		private ICredentialsHandler _credentialsHandler;
		/// <summary>
		/// One in-flight request, keyed by options Id in InProcDownloads; abort sets isCancelled,
		/// and UploadCallback checks it between file chunks.
		/// </summary>
		public class DownloadRequestState
    {
        // This class stores the State of the request.
        public HttpWebRequest request;
			public TransferOptions options;
        public bool isCancelled;

        public DownloadRequestState()
        {
            request = null;
			    options = null;
            isCancelled = false;
        }
    }

		public class TransferParams
		{
			public string file_type { get; set; }
			public string ref_id {get;set;}
			public string file_name { get; set; }
			public string domain_id {get;set;}
			public string descr { get; set; }

			/// <summary>
			/// MakeOptions replaces every default set here, leaving them only for callers that
			/// build TransferParams themselves.
			/// </summary>
			public TransferParams()
			{
				this.file_type = "so-doc";
				ref_id = "image.jpg";
				descr = "Mobile upload";
			}

		}

		public class TransferOptions {
			public byte[] FileBytes {get;set;}
    	public string FilePath {get;set;}
			public string Url { get; set; }
			public bool TrustAllHosts { get; set; }
			public string Id { get; set; }
			public string Headers { get; set; }
			public string CallbackId { get; set; }

			public bool ChunkedMode { get; set; }
			public string Server { get; set; }
			public string FileKey { get; set; }
			public string FileName { get; set; }
			public string MimeType { get; set; }
			public string Params { get; set; }

			public TransferParams ParamsObj { get; set; }

			public string Method { get; set; }

			/// <summary>
			/// Empty strings instead of nulls, so these format cleanly into the file part's
			/// Content-Disposition header.
			/// </summary>
			public TransferOptions ()
			{
				
				this.FileKey = "";
				this.FileName = "";
				this.MimeType = "";
			}
		}

		public class FileUploadResult
		{
			public long BytesSent { get; set; }
			public long ResponseCode { get; set; }
			public string Response { get; set; }
			public FileUploadResult(long bytesSent, long responseCode, string response) {
				this.BytesSent = bytesSent;
				this.ResponseCode = responseCode;
				this.Response = response;
			}
		}

		public class FileTransferError {
			public int Code {get;set;}
			public string Source {get;set;}
			public string Target {get;set;}
			public string Body {get;set;}
			public int HttpStatus {get;set;}
			public FileTransferError(int errorCode) {
				this.Code = errorCode;
				this.Source = null;
				this.Target = null;
				this.HttpStatus = 0;
				this.Body = "";
			}
			public FileTransferError(int errorCode, string source, string target, int status, string body = "") {

				this.Code = errorCode;
				this.Source = source;
				this.Target = target;
				this.HttpStatus = status;
				this.Body = body;
			}
		}

		public class FileTransferProgress
		{
			public bool LengthComputable { get; set; }

			public long BytesLoaded { get; set; }
			public long BytesTotal { get; set; }
			/// <summary>
			/// LengthComputable is true only when a positive total is given.
			/// </summary>
			public FileTransferProgress(long bTotal = 0, long bLoaded = 0) {
				this.LengthComputable = bTotal > 0;
				this.BytesLoaded = bLoaded;
				this.BytesTotal = bTotal;
			}
		}

		// Error codes
		public const int FileNotFoundError = 1;
		public const int InvalidUrlError = 2;
		public const int ConnectionError = 3;
		public const int AbortError = 4;

		/// <summary>
		/// Static, so every instance shares it; a new request with an Id already present replaces
		/// the stored state. UploadFileAsync always uses Id "1" and upload uses "61". Entries are
		/// removed only by abort.
		/// </summary>
		private static Dictionary<string, DownloadRequestState> InProcDownloads = new Dictionary<string, DownloadRequestState>();

		/// <summary>
		/// The task for the one UploadFileAsync call in progress; null means none is pending, and
		/// SetUploadResult clears it again.
		/// </summary>
		TaskCompletionSource<bool> mWaiter;

		/// <summary>
		/// Runs after each response is closed or has failed, on whatever thread the response
		/// callback uses.
		/// </summary>
		public Action CallbackAction;

		private long bytesSent;

		/// <summary>
		/// Computed once per instance from the current tick count in hex, so every request from one
		/// instance shares this multipart boundary.
		/// </summary>
		private string Boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");

		public GaltaZoFileTransfer (ICredentialsHandler credentialsHandler)
		{
			if (credentialsHandler == null) {
				throw new ArgumentNullException ("credentialsHandler");
			}
			this._credentialsHandler = credentialsHandler;
		}

		public Task<bool> UploadFileAsync(byte[] fileBytes ,string filepath, string fileName, string photoDescription, string refId, string mimeType, string fileType)
		{
			// A second call made while one is still pending gets false at once and starts nothing.
			if(mWaiter != null)
				return Task.FromResult(false);
			var waiter = mWaiter = new TaskCompletionSource<bool>();
			var options = MakeOptions(fileBytes,filepath, fileName, photoDescription, refId, mimeType, fileType);
			options.FileBytes = fileBytes;
			// The upload can end, and clear mWaiter, on another thread before Upload returns.
			Upload(options);
			return waiter.Task;
		}

		/// <summary>
		/// Completes the pending task and clears it, so the next upload can start; with no task
		/// pending, the result is dropped.
		/// </summary>
		void SetUploadResult(bool result)
		{
			if (mWaiter != null) {
				mWaiter.SetResult (result);
				mWaiter = null;
			}
		}

		/// <summary>
		/// The file name, type, description, reference id and the current user's domain are
		/// serialized to JSON in Params, and UploadCallback sends each of them as its own form
		/// field.
		/// </summary>
		TransferOptions MakeOptions(byte[] fileBytes,string filepath, string fileName, string photoDescription, string ref_id, string mimeType, string fileType)
		{
			var transferParams = new TransferParams
			{
				file_name = fileName,
				file_type = fileType,
				descr = photoDescription,
				domain_id = DataStorage.Storage.CurrentUser.UserDomain,
				ref_id = ref_id
			};

			return new TransferOptions {
				FileBytes = fileBytes,
				FilePath = filepath,
				Server = this._credentialsHandler.GetUrl() + "/uploads/do_upload",
				FileKey = "files[]",
				FileName = fileName,
				MimeType = mimeType,
        Params = Newtonsoft.Json.JsonConvert.SerializeObject(transferParams),
				TrustAllHosts = false,
				ChunkedMode = true,
				Id = "1"
			};
		}

		/// <summary>
		/// Sets a property named after the header with hyphens removed, e.g. "Content-Type" gives
		/// ContentType. GetDeclaredProperty sees only properties declared on the request's own
		/// runtime type; if none matches, CurrentProperty is null and SetValue throws.
		/// </summary>
		public void SetHeader(HttpWebRequest Request, string Header, string Value)
		{
			var nfo =Request.GetType().GetTypeInfo();

			PropertyInfo CurrentProperty = nfo.GetDeclaredProperty(Header.Replace("-",string.Empty));
			CurrentProperty.SetValue(Request, Value, null);
		}

    void Upload (TransferOptions options)
    {
        HttpWebRequest webRequest = null;

        try {
            Uri serverUri;
            try {
                // A malformed server URL fails the pending task at once instead of throwing.
                serverUri = new Uri(options.Server);
            } catch (Exception) {
                SetUploadResult(false);
                return;
            }

            webRequest = (HttpWebRequest)WebRequest.Create(serverUri);
            // This creates the multipart request (aka boundary, aka request separator, aka separator)
            webRequest.ContentType = "multipart/form-data; boundary=" + Boundary;
            webRequest.Method = "POST";

            if (!String.IsNullOrEmpty(options.Headers)) 
            {
                // The Headers string is read by parseHeaders; if it can't be parsed, the null
                // result throws in the foreach and the outer catch fails the task.
                Dictionary<string, string> headers = parseHeaders(options.Headers);
                                
                foreach (string key in headers.Keys) 
                {
                    webRequest.Headers[key] = headers[key];
                }
            }

            // Store the State of this request
            DownloadRequestState state = new DownloadRequestState();
            state.options = options;
            state.request = webRequest;
            InProcDownloads[options.Id] = state;

            // Add cookies to request
            webRequest.CookieContainer = new CookieContainer();
            webRequest.CookieContainer.Add(serverUri, DataStorage.Storage.Cookies);

            // Returns at once; the body is written later in UploadCallback on a callback thread.
            webRequest.BeginGetRequestStream(new AsyncCallback(UploadCallback), state);
        } catch (Exception) {
            SetUploadResult(false);
        }
    }

		/// <summary>
		/// Body layout: for each Params pair, "--boundary", a Content-Disposition line, a blank
		/// line and the value; then "--boundary", the file part headers and the raw bytes; then
		/// CRLF and "--boundary--". Any exception, including a cancel, sets the result false.
		/// </summary>
		async void UploadCallback(System.IAsyncResult asynchronousResult) {
        DownloadRequestState reqState = (DownloadRequestState) asynchronousResult.AsyncState;
        HttpWebRequest webRequest = reqState.request;

       // Reset this, so we can set true at another check
        reqState.isCancelled = false;

        try
        {
            // End the operation
            using (Stream requestStream = webRequest.EndGetRequestStream(asynchronousResult))
            {

                // fileKey is the name of the form element
                // FileName is the name of the file on mobile
                // mimeType is the mime type.

                string lineStart = "--";
                string lineEnd = "\r\n";



                byte[] boundaryBytes = System.Text.Encoding.UTF8.GetBytes(lineStart + Boundary + lineEnd);

                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"" + lineEnd +
												    										lineEnd +
												    										"{1}" + lineEnd;


                if (!String.IsNullOrEmpty(reqState.options.Params)) 
                {
                    Dictionary<string, string> headers = parseHeaders(reqState.options.Params);

                    foreach (string key in headers.Keys)
                    {
                        requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                        string formItem = string.Format(headerTemplate, key, headers[key]);
                        byte[] formItemBytes = System.Text.Encoding.UTF8.GetBytes(formItem);
                        requestStream.Write(formItemBytes, 0, formItemBytes.Length);
                    }
                }

								PCLStorage.IFile file = null;
								try{
									// A failed lookup leaves file null; if FileBytes is also null,
									// the OpenAsync call below then throws and the upload reports
									// false.
									file = await PCLStorage.FileSystem.Current.LocalStorage.GetFileAsync(reqState.options.FilePath + "/" + reqState.options.FileName);
								}
								catch(Exception ex)
								{

								}

								byte[] endRequest = System.Text.Encoding.UTF8.GetBytes(
								    lineEnd + 
								    lineStart + 
								    Boundary + 
								    lineStart + 
								    lineEnd);

								string header = string.Format(
								    "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"" + lineEnd +
								    "Content-Type: {2}" + lineEnd + lineEnd,
								    reqState.options.FileKey,
								    reqState.options.FileName,
								    reqState.options.MimeType);

								byte[] headerBytes = System.Text.Encoding.UTF8.GetBytes(header);

								byte[] buffer = new byte[4096];
								int bytesRead = 0;
								this.bytesSent = 0;

								requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
								requestStream.Write(headerBytes, 0, headerBytes.Length);
								
								reqState.isCancelled = false;

								Stream inputStream = null;
								// Bytes given in options take the place of the stored file; only
								// the file path streams in 4096-byte chunks and checks for cancel.
								if (reqState.options.FileBytes == null){
									inputStream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite);
								}
								if (inputStream != null) {
									while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0) {
										if (!reqState.isCancelled) {
											requestStream.Write(buffer, 0, bytesRead);
											this.bytesSent += bytesRead;
										} else {
											throw new Exception("UploadCancelledException");
										}    
									}
								} else if (reqState.options.FileBytes != null) {
									requestStream.Write(reqState.options.FileBytes, 0, reqState.options.FileBytes.Length);
								}
								inputStream?.Dispose();
								requestStream.Write(endRequest, 0, endRequest.Length);
            }

            // True here means the whole body was written, not that the server accepted it; the
            // response is only read later.
            this.SetUploadResult(true);

            // Keep this last
            IAsyncResult result = webRequest.BeginGetResponse(new AsyncCallback(AsyncReadCallback), reqState);
    	} catch (Exception ex) {            
            this.SetUploadResult(false);
        }
}

		/// <summary>
		/// Closing the response, or the error response carried by the WebException, releases the
		/// connection; CallbackAction runs in both cases.
		/// </summary>
		private void AsyncReadCallback(IAsyncResult asynchronousResult)
		{			
			// Ends the request and closes its response, an error status's too, so the connection
			// is released.
			try
			{
				((DownloadRequestState)asynchronousResult.AsyncState).request.EndGetResponse(asynchronousResult).Dispose();
			}
			catch (WebException e)
			{
				e.Response?.Dispose();
			}
			CallbackAction?.Invoke ();

		}

		/// <summary>
		/// Returns false with the first string "error" found in the objects under "files", e.g.
		/// {"files":[{"error":"too big"}]} gives "too big". A body with no "files" property makes
		/// Property return null and throws.
		/// </summary>
		bool CheckResponse(string _response,out string _msg){
			var files = JObject.Parse (_response).Property ("files").Value.Children<JObject> ();
			foreach (var file in files) {
				var error = file.Property ("error");
				if (error != null && error.Value.Type == JTokenType.String) {
					_msg = error.Value.ToString ();
					return false;
				}
			}
			_msg = null;
			return true;
		}


		/// <summary>
		/// Builds fresh options from the given ones and sends the same multipart body as Upload.
		/// FileBytes is not copied, so UploadCallback reads the file from FilePath and FileName.
		/// ParamsObj's ref_id is overwritten on the caller's object. Every failure before the
		/// request starts returns silently, and the result goes to whatever UploadFileAsync task is
		/// pending.
		/// </summary>
		public void upload(TransferOptions options,string ref_id) {

			TransferOptions uploadOptions = null;

			HttpWebRequest webRequest = null;

			try
			{
				try
				{
					uploadOptions = new TransferOptions();
					uploadOptions.FilePath = options.FilePath;
					uploadOptions.Server = this._credentialsHandler.GetUrl() + "/uploads/do_upload";
					uploadOptions.FileKey = options.FileKey;
					uploadOptions.FileName = options.FileName;
					uploadOptions.MimeType = options.MimeType;
					options.ParamsObj.ref_id = ref_id;
					uploadOptions.Params =  Newtonsoft.Json.JsonConvert.SerializeObject(options.ParamsObj);
					uploadOptions.TrustAllHosts = options.TrustAllHosts;
					uploadOptions.ChunkedMode = options.ChunkedMode;
					uploadOptions.Headers = options.Headers;
					uploadOptions.Id = "61";
				}
				catch (Exception ex)
				{
					return;
				}

				Uri serverUri;
				try {
					serverUri = new Uri(uploadOptions.Server);
				} catch (Exception ) {
					return;
				}



				webRequest = (HttpWebRequest)System.Net.WebRequest.Create(serverUri);
				// This creates the multipart request (aka boundary, aka request separator, aka separator)
				webRequest.ContentType = "multipart/form-data; boundary=" + Boundary;

				webRequest.Method = "POST";

				if (!String.IsNullOrEmpty(uploadOptions.Headers)) {
					Dictionary<string, string> headers = parseHeaders(uploadOptions.Headers);

					foreach (string key in headers.Keys) {
						webRequest.Headers[key] = headers[key];
					}
				}

				// Store the State of this request
				DownloadRequestState state = new DownloadRequestState();
				state.options = uploadOptions;
				state.request = webRequest;
				InProcDownloads[uploadOptions.Id] = state;

				// Add cookies to request
				webRequest.CookieContainer = new CookieContainer();

				webRequest.CookieContainer.Add(serverUri, DataStorage.Storage.Cookies);

				webRequest.BeginGetRequestStream(new AsyncCallback(UploadCallback), state);
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Reads a flat JSON object of string pairs by hand. It strips one outer brace, splits at
		/// the commas that start the next "key":, and cuts each pair at its first colon.
		/// {"a":"1","b":"x:y, z"} gives a=1 and b=x:y, z. Pairs with no key are skipped. Any
		/// parse error returns null rather than an empty dictionary, so callers then throw inside
		/// their own catch.
		/// </summary>
		protected Dictionary<string, string> parseHeaders(string jsonHeaders)
		{
			try
			{
				Dictionary<string, string> headers = new Dictionary<string, string>();

				string firstReplace = jsonHeaders.StartsWith("{") ? jsonHeaders.Substring(1) : jsonHeaders;

				string secondReplace = firstReplace.EndsWith("}") ? firstReplace.Substring(0, firstReplace.Length - 1) : firstReplace;
              
              // Splits only at commas followed by a quoted key and a colon, so commas inside a
              // quoted value stay in that value.
              string[] pairs = System.Text.RegularExpressions.Regex.Split(secondReplace, @",(?=\s*""(?:[^""\\]|\\.)*""\s*:)");

				for (int pairIndex = 0; pairIndex < pairs.Length; pairIndex++)
				{
					int index = pairs[pairIndex].IndexOf(':');
					if (index > 0)
					{
						string[] split = new string[2];
						split[0] = pairs[pairIndex].Substring(0, index);
						split[1] = pairs[pairIndex].Substring(index + 1);

						// Each side is read as a JSON string literal, which removes the quotes and
						// unescapes it; a repeated key keeps the last value.
						split[0] = Newtonsoft.Json.JsonConvert.DeserializeObject<String>(split[0]);
						split[1] = Newtonsoft.Json.JsonConvert.DeserializeObject<String>(split[1]);

						headers[split[0]] = split[1];
					}
				}

				return headers;

			}
			catch (Exception ex)
			{

			}

			return null;
		}

		public void download(String options)
		{
			TransferOptions downloadOptions = null;
			HttpWebRequest webRequest = null;

			try
			{
				// Expects a JSON array of six strings: URL, file path, trust flag, id, headers and
				// callback id. A shorter array throws and the call returns.
				string[] optionStrings = JsonConvert.DeserializeObject<String[]>(options);

				downloadOptions = new TransferOptions();

				

				downloadOptions.Url = optionStrings[0];
				downloadOptions.FilePath = optionStrings[1];
				bool trustAllHosts;
				// A value that isn't "true" or "false" leaves trustAllHosts false.
				bool.TryParse(optionStrings[2], out trustAllHosts);
				downloadOptions.TrustAllHosts = trustAllHosts;
				downloadOptions.Id = optionStrings[3];
				downloadOptions.Headers = optionStrings[4];

				string callbackId = downloadOptions.CallbackId = optionStrings[5];

			}
			catch (Exception ex)
			{

				return;
			}

			// starting with x-wmapp0 means it is a local file.
			try
			{
				// Local URLs are not fetched.
				if (downloadOptions.Url.StartsWith("x-wmapp0") || downloadOptions.Url.StartsWith("file:"))
				{
					return;
				}
				webRequest = (HttpWebRequest)WebRequest.Create(downloadOptions.Url);
			}
			catch (Exception ex)
			{
				return;
			}

			if (downloadOptions != null && webRequest != null)
			{
				// Store the State of this request
				DownloadRequestState state = new DownloadRequestState();
				state.options = downloadOptions;
				state.request = webRequest;
				InProcDownloads[downloadOptions.Id] = state;

				if (!String.IsNullOrEmpty(downloadOptions.Headers))
				{
					Dictionary<string, string> headers = parseHeaders(downloadOptions.Headers);

					foreach (string key in headers.Keys)
					{
						webRequest.Headers[key] = headers[key];
					}
				}

				try
				{
					webRequest.BeginGetResponse(new AsyncCallback(downloadCallback), state);

				}
				catch (System.Net.WebException ex)
				{

				}
            }
		}

		/// <summary>
		/// Takes a JSON array of the request id and a callback id. A request that already has its
		/// response is only marked cancelled and stays in the map; one without a response is
		/// aborted and removed.
		/// </summary>
		public void abort(string options)
		{
			string[] optionStrings = JsonConvert.DeserializeObject<String[]>(options);

			string toCancel = optionStrings[0];
            string callbackId = optionStrings[1];

            if (InProcDownloads.ContainsKey(toCancel))
			{

				DownloadRequestState state = InProcDownloads[toCancel];

				if (!state.isCancelled)
				{
					state.isCancelled = true;

					if (!state.request.HaveResponse)
					{
						state.request.Abort();
						InProcDownloads.Remove(toCancel);
					}
				}
			}
		}

		private void DispatchFileTransferProgress(long bytesLoaded, long bytesTotal, string callbackId, bool keepCallback = true)
        {
            FileTransferProgress fileTransferProgress = new FileTransferProgress(bytesTotal, 0);
            fileTransferProgress.BytesLoaded = bytesLoaded;
        }

		private void downloadCallback(IAsyncResult asynchronousResult)
		{	
		}

		private void uploadCallback(IAsyncResult asynchronousResult)
		{
		}

		private void ReadCallback(IAsyncResult asynchronousResult)
		{
		}

		/// <summary>
		/// Returns the path up to and including its last '/', e.g. "a/b/c.jpg" gives "a/b/". A path
		/// with no '/' gives "" because -1 + 1 is 0, and a null path also returns "" through the
		/// catch.
		/// </summary>
		private string getDirectoryName(string filePath)
		{

			try
			{

				return filePath.Substring(0, filePath.LastIndexOf('/') + 1);
			}
			catch
			{

				return "";
			}
		}

    }
}
