using net.sf.saxon.@event;

namespace com.weldelia.config
{
    // Marks output serialized under an evaluation licence with a comment at the start of each document.
    public class EvaluationNuisance : ProxyReceiver
    {
        public EvaluationNuisance(Receiver next) : base(next)
        {
        }

        public override void startDocument(int properties)
        {
            base.startDocument(properties);
            this.comment(java.lang.CharSequence.Cast(" Produced under an evaluation license: not for production use "), null, 0);
        }
    }
}
