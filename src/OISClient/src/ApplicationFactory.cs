/*
 * Creates the Application for each execution context and hands destruction back to the instance's
 * own Destroy method.
 */
using Micros.PosCore.Extensibility;


namespace EOSS2
{
    public class ApplicationFactory : IExtensibilityAssemblyFactory
    {        
        public ExtensibilityAssemblyBase Create(IExecutionContext context)
        {
            return new Application(context);            
        }

        public void Destroy(ExtensibilityAssemblyBase app)
        {
            app.Destroy();
        }
    }
}
