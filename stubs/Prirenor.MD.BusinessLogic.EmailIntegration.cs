// Stand-in for the missing product library Prirenor.MD.BusinessLogic.EmailIntegration: the mail protocols
// of the email integration (inboxes read by the server).
namespace Prirenor.MD.BusinessLogic.EmailIntegration
{
    public enum EmailProtocol
    {
        IMAP,
        POP3,
        EWS
    }
}
