/*
 * Raised by checkResponseState for 410 Gone when the caller sets careNotFound; it carries no data
 * of its own.
 */
using System;
using System.Runtime.Serialization;

namespace com.rational.ag.loader.exceptions
{
	[Serializable]
	class NotFoundException : Exception {
		public NotFoundException() {
		}

		public NotFoundException(string message) : base(message) {
		}

		public NotFoundException(string message, Exception inner) : base(message, inner) {
		}

		protected NotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
