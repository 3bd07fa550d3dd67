/*
 * Exception subclass with the four standard constructors, including the serialization one, and no
 * data of its own.
 */
using System;
using System.Runtime.Serialization;

namespace com.rational.ag.loader.exceptions
{
	[Serializable]
	class ConfigurationException : Exception {
		public ConfigurationException() {
		}

		public ConfigurationException(string message) : base(message) {
		}

		public ConfigurationException(string message, Exception inner) : base(message, inner) {
		}
		
		protected ConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
