/*
 * Base for each message the communication thread sends; Execute does all stream work.
 */
using HMI.DataHandling;


namespace RemoteViewer.Protocol
{
  public abstract class Request
  {
    public abstract void Execute(ProtocolStream stream);

    public Request()
    {
    }
  }
}
