/*
 * Checks that the delivery endpoints answer 404, with a message naming the id, for a delivery note
 * id and a store id that match no row. Both calls go through a client made with new Api() rather
 * than Api.SignedIn().
 */
using System.Net;
using Xunit;

namespace BRILEVIO.Tests
{
    /// <summary>
    /// The delivery notes' refusals, which SyncDeliveryNotes (its job test) does not reach: an unknown
    /// delivery note or store.
    /// </summary>
    public class DeliveryTests
    {
        [Fact]
        public void AnUnknownDeliveryNoteOrStoreIsNotFound()
        {
            // Each id is made unknown by going 100000 past the highest existing id. On an empty
            // table MAX gives null, and the ?? 0 turns that into 100000.
            int unknownNote = (Api.Scalar("SELECT MAX(id) FROM butikleverantorsbestallning") ?? 0) + 100000;
            int unknownStore = (Api.Scalar("SELECT MAX(id) FROM butikregister") ?? 0) + 100000;
            using (var api = new Api())
            {
                var note = api.Get("Delivery/MarkDeliveryOk/?deliveryId=" + unknownNote);
                Assert.Equal(HttpStatusCode.NotFound, note.StatusCode);
                Assert.Contains("Delivery note with id " + unknownNote + " not found.", note.Content.ReadAsStringAsync().Result);
                var store = api.Get("Delivery/?storeid=" + unknownStore);
                Assert.Equal(HttpStatusCode.NotFound, store.StatusCode);
                Assert.Contains("Store with id " + unknownStore + " not found.", store.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
