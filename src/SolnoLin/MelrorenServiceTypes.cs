using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using FalconS3;
using System.Net.Http.Headers;

namespace SolnoLin
{
    public class MelrorenCatalogProductAlsoPurchased
    {
        public int cardId;
        public string setName;
        public string cleanSetName;
        public string productName;
        public string purchasedProductName;
        public string purchasedProductCleanName;
        public int purchasedCount;
        public double lowestPrice;
        public int purchasedStoreProductId;
        public DateTime addedDt;
        public bool usesCdn;
    }

	public class MelrorenUserInfo
	{
		public string firstName;
		public string lastName;
		public string nickname;
		public string oAuthNickname;
		public string emailAddress;
		public string storeKey;
		public bool isKioskUser;
		public bool isStoreOwner;
		public decimal storeCreditBalance;
		public int elreFenPointsBalance;
		public IEnumerable<MelrorenUserInfoGroup> groups;

		private const int allOrdersGroup = 1055;
		[JsonIgnore]
		public bool hasOrderListCapability => this.groups.Any(g => g.GroupId == allOrdersGroup);
	}


	public class MelrorenUserInfoGroup
	{
		public int GroupId;
		public string GroupName;
	}

	public class MelrorenStoreInfo
	{
		public string storeKey;
		public string name;
		public string level;
		public string status;
		public bool isCertifiedHobbyShop;
		public bool isDirect;
		public bool isGoldStar;
		public string completedSalesRank;
		public string emailContact;
		public string storefrontUrl;
		public bool isProStore;
		public decimal inventoryValueCurrent;
		public decimal inventoryValueLimit;
		public long productCountCurrent;
		public long productCountLimit;
		public long dailyEntryCountCurrent;
		public long dailyEntryCountLimit;
		public decimal productPriceMax;
	}

	public class ApiRequestCompletedEventArgs : EventArgs
	{
		public string Endpoint { get; set; }
		public int TimeSpentMs { get; set; }
	}

	/// <summary>
	/// Upload body that copies a stream to the request in chunks and reports progress, completion
	/// or error through callbacks; an error also fails the copy.
	/// </summary>
	public class ProgressableStreamContent : HttpContent
	{
		// Default size of the buffer used when reading the stream.
		public const int defaultChunkSize = 4096;

		private Stream content;
		private int bufferSize;
		private bool contentConsumed;
		private Func<long, long, Task> onProgress;
		private Func<Task> onComplete;
		private Func<Exception, Task> onError;

		public ProgressableStreamContent (Stream content, Func<long, long, Task> onProgress, Func<Task> onComplete, Func<Exception, Task> onError, int bufferSize = defaultChunkSize)
		{
			if (content == null)
			{
				throw new ArgumentNullException("content");
			}
			if (bufferSize <= 0)
			{
				throw new ArgumentOutOfRangeException("bufferSize");
			}

			this.content = content;
			this.bufferSize = bufferSize;
			this.onProgress = onProgress;
			this.onComplete = onComplete;
			this.onError = onError;
		}

		protected override Task SerializeToStreamAsync (Stream stream, TransportContext context)
		{
			this.PrepareContent();
			// Errors are handed to onError and then rethrown, so the returned task fails when the
			// copy failed.
			return Task.Run(() =>
				{
					try 
					{
						var buffer = new Byte[this.bufferSize];
						// Requires a stream whose Length is known; non-seekable streams without a
						// length throw here and go to onError.
						var size = this.content.Length;
						long uploaded = 0;
						
						// Progress callbacks run in order on this task and are not awaited; the
						// completion and error callbacks run on separate tasks.
						onProgress?.Invoke(0, size);
						// The content stream stays open for a second serialization, which
						// PrepareContent rewinds; Dispose closes it.
						while (true)
							{
								var length = this.content.Read(buffer, 0, buffer.Length);
								if (length <= 0) break;

								uploaded += length;
								stream.Write(buffer, 0, length);
								
								onProgress?.Invoke(uploaded, size);
							}
						Task.Run(() => { if (onComplete != null) onComplete(); });
					}
					catch (Exception ex)
					{
						Task.Run (() => { if (onError != null) onError(ex); });
						throw;
					}
				}
			);
		}
		
		protected override bool TryComputeLength (out long length)
		{
			// Reports the full stream length, which sets Content-Length, not the bytes left from
			// the current position.
			length = this.content.Length;
			return true;
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				this.content.Dispose();
			}
			
			base.Dispose(disposing);
		}

		private void PrepareContent ()
		{
			// The first serialization only marks the content consumed; later ones rewind or throw.
			if (this.contentConsumed)
			{
				// If the content needs to be written to a target stream a 2nd time, then the stream must support
				// seeking (e.g. a FileStream), otherwise the stream can't be copied a second time to a target 
				// stream (e.g. a NetworkStream).
				if (content.CanSeek)
				{
					content.Position = 0;
				}
				else
				{
					throw new InvalidOperationException("SR.net_http_content_stream_already_read");
				}
			}
			contentConsumed = true;
		}
	}

	public class MelrorenLoginCredentials
	{
		public string email;
		public string password;
		public string sessionId;
	}

	public class MelrorenStoreCustomListing
	{
		public string CustomListingId;
		public string Url;
	}

	public class MelrorenApiUserFirebaseId
	{
		public string FirebaseId { get; set; }
		public string AppName { get; set; }
	}
	
	public class MelrorenProductListKey
    {
        public string productListKey;
    }

   	public class MelrorenProductListItem
   	{
   		public int quantity;
   		public long productConditionId;
   	}
}
