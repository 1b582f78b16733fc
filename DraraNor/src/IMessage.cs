/*
 * A message that exposes its transaction ID read-only, as SDP offers and answers do.
 */
namespace DraraNor {
	public interface IMessage {
		ReadOnlyByteArray TransactionID { get; }
	}
}
