/*
 * Exposes the error code and description of a server message whose data carries an error object,
 * as MessageFactory selects.
 */
namespace Telerik.MobileTesting.Communication.Messages
{
    public class ErrorMessage : ServerMessage
    {
        public ErrorMessage(ServerMessage message) : base(message)
        {
        }

        public int Code
        {
            get
            {
                return data.error.code;
            }
        }

        public string Description
        {
            get
            {
                return data.error.description;
            }
        }
    }
}
