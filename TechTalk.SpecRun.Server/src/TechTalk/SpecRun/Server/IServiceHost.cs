/*
 * Contract for a server host that can be closed and disposed.
 */
using System;

namespace TechTalk.SpecRun.Server
{
	public interface IServiceHost : IDisposable
	{
		void Close();
	}
}
