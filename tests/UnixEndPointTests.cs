using System;
using System.Net.Sockets;
using Mono.Unix;
using Xunit;

namespace CyneBex.Tests
{
	public class UnixEndPointTests
	{
		[Fact]
		public void AddressRoundTripKeepsThePath ()
		{
			var endPoint = new UnixEndPoint ("/tmp/cynebex.sock");
			var address = endPoint.Serialize ();

			Assert.Equal (AddressFamily.Unix, address.Family);
			var back = (UnixEndPoint) endPoint.Create (address);
			Assert.Equal ("/tmp/cynebex.sock", back.Filename);
			Assert.Equal (endPoint, back);
		}

		[Fact]
		public void EmptyNameIsRefusedAndEmptyAddressIsUnnamed ()
		{
			Assert.Throws<ArgumentException> (() => new UnixEndPoint (""));
			var unnamed = (UnixEndPoint) new UnixEndPoint ("x").Create (new System.Net.SocketAddress (AddressFamily.Unix, 2));
			Assert.Equal ("", unnamed.Filename);
		}
	}
}
