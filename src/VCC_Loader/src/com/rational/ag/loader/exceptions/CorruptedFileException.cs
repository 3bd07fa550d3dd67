/*
 * Raised by download and decompress when a file's MD5 hash does not match; it adds no data beyond
 * message and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace com.rational.ag.loader.exceptions
{
	[Serializable]
	class CorruptedFileException : Exception {
		public CorruptedFileException() {
		}

		public CorruptedFileException(string message) : base(message) {
		}

		public CorruptedFileException(string message, Exception inner) : base(message, inner) {
		}
		
		protected CorruptedFileException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
