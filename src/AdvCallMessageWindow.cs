/// <summary>
/// Message window of the call log; its rows are made as in the chat window.
/// </summary>
public class AdvCallMessageWindow : AdvChatMessageWindow
{
}
