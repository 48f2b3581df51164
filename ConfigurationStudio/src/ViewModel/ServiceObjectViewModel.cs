/*
 * Protocol object view model whose module type label is "Object Extension"; both constructors just
 * pass a model or another view model to the base.
 */
using ConfigurationStudio.Model;
using System;

namespace ConfigurationStudio.ViewModel
{
    public class ServiceObjectViewModel : ProtocolObjectViewModel
    {
        public override String ModuleTypeString { get { return "Object Extension"; } }

        public ServiceObjectViewModel(ServiceObjectModel serviceObject)
            : base(serviceObject) { }

        public ServiceObjectViewModel(ServiceObjectViewModel serviceObjVM)
            : base(serviceObjVM)
        { }
    }
}
