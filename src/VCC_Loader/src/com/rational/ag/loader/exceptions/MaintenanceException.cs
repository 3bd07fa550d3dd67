/*
 * Raised by checkResponseState when the server answers 503 Service Unavailable; it carries no data
 * of its own.
 */
using System;
using System.Runtime.Serialization;

namespace com.rational.ag.loader.exceptions
{
	[Serializable]
	class MaintenanceException : Exception {
		public MaintenanceException() {
		}

		public MaintenanceException(string message) : base(message) {
		}

		public MaintenanceException(string message, Exception inner) : base(message, inner) {
		}
		
		protected MaintenanceException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
