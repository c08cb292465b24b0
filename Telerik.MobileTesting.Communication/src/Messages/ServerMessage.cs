/*
 * Models a routed message with sender, recipient, id and a free-form data payload, and builds
 * replies to it. Each reply is addressed back to the sender and refers to this message's id. Its
 * data is either passed through or wrapped as a result object holding a code and a reason.
 */
namespace Telerik.MobileTesting.Communication.Messages
{
	public class ServerMessage
	{
		public ServerMessage()
		{
		}

		/// <summary>
		/// Copies all four properties; data refers to the same object and is not cloned.
		/// </summary>
		public ServerMessage(ServerMessage message)
		{
			fromId = message.fromId;
			toId = message.toId;
			id = message.id;
			data = message.data;
		}

		public string fromId { get; set; }

		public string toId { get; set; }

		public string id { get; set; }

		public dynamic data { get; set; }
		
		/// <summary>
		/// For a message from "A" with id "42", the reply has toId "A" and responseToMessageId
		/// "42".
		/// </summary>
		private ResponseMessage CreateResponse(object data)
		{
			return new ResponseMessage
			{
				toId = fromId,
				responseToMessageId = id,
				data = data
			};
		}

		public ResponseMessage CreateResponseFromWebCommand(dynamic webResult)
		{
			return CreateResponse(webResult);
		}

		public ResponseMessage CreateSuccessResponse(string reason = "success")
		{
			return CreateResponse(new { result = new { code = MessageConstants.SuccessCode, reason = reason } });
		}

		public ResponseMessage CreateFailureResponse(string reason)
		{
			return CreateResponse(new { result = new { code = MessageConstants.FailureCode, reason = reason } });
		}

		public ResponseMessage CreateFailureCommandMissing()
		{
			return CreateFailureResponse("The received message did not contain a command.");
		}

		public ResponseMessage CreateFailureCannotHandleCommands(string stateDescription)
		{
			// For example, "connecting" gives "Cannot handle commands while connecting."
			return CreateFailureResponse(string.Format("Cannot handle commands while {0}.", stateDescription));
		}
	}
}
