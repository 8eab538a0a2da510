/*
 * Shape of the text-scan JSON reply as mapped by Newtonsoft.Json: a top-level code, message and
 * request id wrap one Datum per scanned task. Each Datum carries its own status, content and ids,
 * plus Result entries per scene with a label, rate and suggestion.
 */
using Newtonsoft.Json;

namespace greenTextCsharpSdk
{
	public class AliYunGreenResult
	{
		[JsonProperty("code")]
		public int Code { get; set; }

		[JsonProperty("data")]
		public Datum[] Data { get; set; }

		[JsonProperty("msg")]
		public string Msg { get; set; }

		[JsonProperty("requestId")]
		public string RequestId { get; set; }
	}

	public class Datum
	{
		[JsonProperty("code")]
		public int Code { get; set; }

		[JsonProperty("content")]
		public string Content { get; set; }

		[JsonProperty("dataId")]
		public string DataId { get; set; }

		[JsonProperty("msg")]
		public string Msg { get; set; }

		[JsonProperty("results")]
		public Result[] Results { get; set; }

		[JsonProperty("taskId")]
		public string TaskId { get; set; }
	}

	public class Result
	{
		[JsonProperty("label")]
		public AliYunLabel Label { get; set; }

		[JsonProperty("rate")]
		public float Rate { get; set; }

		[JsonProperty("scene")]
		public string Scene { get; set; }

		/// <summary>
		/// TextScan.TextVerification returns this value from the first Result of the first Datum.
		/// </summary>
		[JsonProperty("suggestion")]
		public AliYunSuggestion Suggestion { get; set; }
	}
}
