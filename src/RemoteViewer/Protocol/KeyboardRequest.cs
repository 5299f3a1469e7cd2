/*
 * Holds a key code and whether the key went down or up. GeniusProtocol.KeyDown and KeyUp queue one
 * only while connected.
 */
using HMI.Utils;


namespace RemoteViewer.Protocol
{
  public class KeyboardRequest : Request
  {
      public int KeyCode;
      public bool IsPressed;

      public KeyboardRequest(int keyCode, bool isPressed)
      {
          KeyCode = keyCode;
          IsPressed = isPressed;
      }

      public override void Execute(ProtocolStream stream)
      {
          //  NOT supported!?
      }
  }
}
