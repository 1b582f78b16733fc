/*
 * Provides two kinds of credentials for STUN message integrity. Long-term credentials build the
 * HMAC key from username, realm and password, and can do so only once a realm is set. Short-term
 * credentials use the password bytes as the key from construction. Each kind writes its
 * identifying attributes into an outgoing attribute list and checks a received message's USERNAME,
 * plus REALM for long-term, against its own. Message.HasValidIntegrity then verifies the HMAC with
 * the same key.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

// see: https://tools.ietf.org/html/rfc5389#section-10

namespace DraraNor.Stun {
	public class LongTermCredentials : Credentials {
		public AttributeString realm;
		public AttributeString nonce;
		readonly string password;

		public LongTermCredentials(string username, string password) {
			this.username = new AttributeString(AttributeType.Username, username);
			this.password = password;
		}

		// key = MD5(username ":" realm ":" password)
		public override void CalculateHashKey() {
			// Without a realm the key stays null, so IsValid stays false and
			// Message.AddCredentials adds no MESSAGE-INTEGRITY. The realm must therefore be
			// assigned before this is called.
			if (realm != null)
				hashKey = MD5.HashData(Encoding.UTF8.GetBytes(username.value + ":" + realm.value + ":" + password));
		}

		public override bool IsValid() {
			return realm != null && nonce != null && hashKey != null;
		}

		public override void AddCredentialsToAttributes(List<Attribute> attributes) {
			// Removing earlier copies first keeps exactly one of each attribute when the same list
			// is signed again with a new realm or nonce.
			attributes.RemoveAll(a => a.attributeType == AttributeType.Username || a.attributeType == AttributeType.Realm || a.attributeType == AttributeType.Nonce);
			attributes.Add(username);
			attributes.Add(realm);
			attributes.Add(nonce);
		}

		public override bool ValidateMessageCredentials(Message m) {
			var user = m.GetUsername();
			var messageRealm = m.GetRealm();
			return user != null && user.value == username.value && messageRealm != null && realm != null && messageRealm.value == realm.value;
		}

		public override bool ValidateMessageIntegrity(Message m, byte[] rawBytes) {
			return m.HasValidIntegrity(this, rawBytes);
		}
	}

	public class ShortTermCredentials : Credentials {
		readonly string password;

		public ShortTermCredentials(string username, string password) {
			this.username = new AttributeString(AttributeType.Username, username);
			this.password = password;
			// The key exists at once, which is why IsValid can return true unconditionally.
			CalculateHashKey();
		}

		// key = password
		public override void CalculateHashKey() {
			hashKey = Encoding.UTF8.GetBytes(password);
		}

		public override bool IsValid() {
			return true;
		}

		public override void AddCredentialsToAttributes(List<Attribute> attributes) {
			attributes.RemoveAll(a => a.attributeType == AttributeType.Username);
			attributes.Add(username);
		}

		public override bool ValidateMessageCredentials(Message m) {
			var user = m.GetUsername();
			return user != null && user.value == username.value;
		}

		public override bool ValidateMessageIntegrity(Message m, byte[] rawBytes) {
			return m.HasValidIntegrity(this, rawBytes);
		}
	}
}
