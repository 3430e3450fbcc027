using System;

namespace StepEvents {
	/// <summary>
	/// Provides data for events that report the progress of a stepped operation
	/// </summary>
	internal sealed class StepEventArgs : EventArgs {
		#region Ctor

		/// <summary>
		/// Overloaded Ctor
		/// </summary>
		/// <param name="step">Current step</param>
		/// <param name="message">Current subStep</param>
		internal StepEventArgs(StepKind step, string message) : this(step, message,
		string.Empty) { }
		/// <summary>
		/// Overloaded Ctor
		/// </summary>
		/// <param name="step">Current step</param>
		/// <param name="message">Current subStep</param>
		/// <param name="fileName">Current fileName</param>
		internal StepEventArgs(StepKind step, string message, string fileName) {
			this.step = step;
			// HasMessage is computed once here, so a null or empty message both give false;
			// callers should check it rather than test GetMessage for null.
			this.hasMessage = message != null && message.Length > 0;
			// The message is stored as passed, so GetMessage may return null even though the field
			// defaults to an empty string.
			this.message = message;
			this.fileName = fileName;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the current operation step
		/// </summary>
		public StepKind Step {
			get {
				return this.step;
			}
		}
		/// <summary>
		/// Indicates whether the current step reports a sub step
		/// </summary>
		public bool HasMessage() {
			return this.hasMessage;
		}
		/// <summary>
		/// Gets the substep name when this operation reports a sub-step
		/// </summary>
		public string GetMessage() {
			return this.message;
		}
		#endregion

		#region Data
		private StepKind step;
		/// <summary>
		/// Flag indicates whether the current step reports a sub step
		/// </summary>
		private readonly bool hasMessage;
		/// <summary>
		/// Local to store the substep name
		/// </summary>
		private readonly string message = string.Empty;
		/// <summary>
		/// The initializer runs before the constructor body, so a null fileName argument still ends
		/// up as null here.
		/// </summary>
		private readonly string fileName = string.Empty;
		#endregion
	}
}
