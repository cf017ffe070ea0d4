/*
 * Checks the app's local helpers without a server: a JWE round trip, request failures reported
 * through the callback, and the string validators and pipe-list helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garrino.Mobile.Data;
using Xunit;

namespace Garrino.Mobile.Tests
{
    public class LocalDataTests
    {
        [Fact]
        public void JweMadeByTheAppOpensWithItsKey()
        {
            // A compact JWE has five dot-separated parts; the decoded payload is the dictionary
            // serialised as JSON, with the non-ASCII text intact.
            string token = Remote.Instance.JweEncode(new System.Collections.Generic.Dictionary<string, string> { { "Valor", "ñandú" } });
            Assert.Equal(5, token.Split('.').Length);
            Assert.Equal("{\"Valor\":\"ñandú\"}", Remote.Instance.JweDecode(token));
            // Overwriting the last four characters corrupts the authentication tag, and JweDecode
            // answers null rather than throwing.
            Assert.Null(Remote.Instance.JweDecode(token.Substring(0, token.Length - 4) + "AAAA"));
        }

        [Fact]
        public async Task RequestsThatCantBeSentAnswerThroughTheCallback()
        {
            // A form of strings to a closed port, and the gateway's path while its address is unset.
            var vistos = new List<Exception>();
            SimpleRequest.StringCallback callback = (status, response, exception) => vistos.Add(exception);
            // Port 1 on loopback refuses the connection, so the callback receives an exception and
            // the awaited call itself still completes.
            await SimpleRequest.Instance.RequestString("POST", "http://127.0.0.1:1/", null, new Dictionary<string, string> { { "rfc", "GODE561231GR8" } }, callback);
            await SimpleRequest.Instance.RequestString("POST", "gateway", null, null, callback);
            Assert.Equal(2, vistos.Count);
            Assert.All(vistos, Assert.NotNull);
        }

        [Fact]
        public void ValidatorsAcceptGoodAndRejectBadInput()
        {
            Assert.True("ana.lopez@correo.example".IsValidEmail());
            Assert.False("ana.lopez@".IsValidEmail());
            Assert.False(((string)null).IsValidEmail());
            Assert.True("GODE561231GR8".IsValidaRFC());
            Assert.True("GOD561231GR8".IsValidaRFC());
            Assert.False("GODE561331GR8".IsValidaRFC());
            Assert.False("".IsValidaRFC());
            Assert.True("0042".IsValidInteger());
            Assert.False("4 2".IsValidInteger());
            // The pipe list trims spaces and drops both the empty entry and the repeated 3,
            // keeping first-seen order.
            var ids = " 3| 5||3|7".DivideByPipeList();
            Assert.Equal(new[] { "3", "5", "7" }, ids);
            Assert.Equal("3|5|7", ids.GetStringDivedeByPipeFromList());
        }
    }
}
