/*
 * Declares an empty static class, so it adds no extension methods.
 */
using EvsaLix.Interfaces;
using EvsaLix.Results;
using EvsaLix.UI.ViewModels;
using FluentValidation;
using ReactiveUI;

namespace Fenreria.UI.Client
{
	public static class ProgrammableSettingsContainerExtensions
	{
	}
}
