using com.weldelia.ee.config;
using com.weldelia.ee.optim;

namespace com.weldelia.config
{
    public class EnterpriseConfiguration : ProfessionalConfiguration
    {
        private readonly MultithreadingFactory multithreadingFactory = new MultithreadingFactory();
        public MultithreadingFactory getMultithreadingFactory() => multithreadingFactory;
        public override java.util.function.Function getFocusTrackerFactory(bool multithreaded) => multithreaded ? new MultithreadedFocusTrackerFactory() : base.getFocusTrackerFactory(false);
    }
}
