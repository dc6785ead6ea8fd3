// Stand-in for the host engine's net.sf.saxon.trace package: an expression tree written out as text.
namespace net.sf.saxon.trace
{
    public class ExpressionPresenter
    {
        private readonly System.Text.StringBuilder text = new System.Text.StringBuilder();
        public void setChildRole(string role) => text.Append(role).Append('=');
        public void emit(string name) => text.Append(name).Append(' ');
        public override string ToString() => text.ToString();
    }
}
