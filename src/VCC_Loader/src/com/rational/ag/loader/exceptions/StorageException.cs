/*
 * Raised by calculateRequiredSpace when the current drive has less free space than the update
 * needs.
 */
using System;
using System.Runtime.Serialization;

namespace com.rational.ag.loader.exceptions
{
	[Serializable]
	class StorageException : Exception {
		public StorageException() {
		}

		public StorageException(string message) : base(message) {
		}

		public StorageException(string message, Exception inner) : base(message, inner) {
		}
		
		protected StorageException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
