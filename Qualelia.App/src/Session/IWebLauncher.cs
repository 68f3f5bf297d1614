using System;
using System.Threading.Tasks;

namespace Qualelia.App.Session;

/// <summary>Opens a web address in the person's browser; false when nothing opened it.</summary>
internal interface IWebLauncher
{
    Task<bool> OpenAsync(Uri address);
}
