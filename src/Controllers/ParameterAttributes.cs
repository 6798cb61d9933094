using System;
using CvEntitiesMsg;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// Lets an empty [FromBody] parameter bind as null instead of answering 400.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class AllowNullAttribute : Attribute, IParameterModelConvention
    {
        public void Apply(ParameterModel parameter)
        {
            parameter.BindingInfo = parameter.BindingInfo ?? new BindingInfo();
            parameter.BindingInfo.EmptyBodyBehavior = EmptyBodyBehavior.Allow;
        }
    }

    /// <summary>
    /// Names the kind of entity that a route parameter identifies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class CVEntityAttribute : Attribute
    {
        public EntityType EntityType { get; }

        public CVEntityAttribute(EntityType entityType)
        {
            EntityType = entityType;
        }
    }
}
