using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Windows;

namespace EvsaVia.Composition
{
    /// <summary>
    /// Application service that defers MEF import satisfaction until the service has started.
    /// </summary>
    public class IoC : IApplicationService
    {
        static bool isStarted ;
        static List<Action> ToDoWhenStarted = new List<Action>();

        public IoC()
        {
        }

        public static CompositionContainer Container { get; set; }

        /// <summary>
        /// Before StartService runs, requests are queued and replayed later against Container,
        /// which must be set by then.
        /// </summary>
        public static void SatisfyImports(object obj)
        {
            if (isStarted)
                AttributedModelServices.SatisfyImportsOnce(Container, obj);
            else
                ToDoWhenStarted.Add(() => AttributedModelServices.SatisfyImportsOnce(Container, obj));
        }

        #region IApplicationService Members

        /// <summary>
        /// The container is made from the program's parts, then the queue is replayed but never
        /// cleared; later requests run immediately because isStarted is now true.
        /// </summary>
        public void StartService(ApplicationServiceContext context)
        {
            Container = new CompositionContainer(new AssemblyCatalog(typeof(IoC).Assembly));
            isStarted = true;
            foreach (var item in ToDoWhenStarted)
            {
                item();
            }
        }

        public void StopService()
        {
        }

        #endregion
    }
}
