// Stand-in for the TapTap SDK's TapTapCallback: the base whose forum callbacks the SDK calls.
namespace com.taptap.sdk
{
    public abstract class TapTapCallback
    {
        public virtual void OnForumAppear()
        {
        }

        public virtual void OnForumDisappear()
        {
        }
    }
}
