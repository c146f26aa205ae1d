/*
 * Empty base class that marks services through the IService interface.
 */
using Tortenex.CrmDesktop.Common.Interfaces;

namespace Tortenex.CrmDesktop.Services.Base;

public abstract class ServiceBase : IService;
