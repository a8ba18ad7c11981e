/*
 * Creates a meta object of any Meta subtype with a parameterless constructor. It fills platform,
 * OS title, executable path, process command line and the optional arguments, sets the computer
 * and user ids to null, and leaves every other field at its default.
 */
using System;
using System.Collections.Generic;
using Talritra.CAT.Model;

namespace Talritra.CAT.Factory
{
	public static class Meta
	{
		public static T Generate<T>(string path,
			string cause = null, Model.GameCenter lgc = null, IEnumerable<Model.Client> clients = null, Model.Most most = null,
			IEnumerable<string> mods = null, string corrupted = null)
			where T : Model.Meta, new()
		{
			var meta = new T();

			meta.platform = Platform.Name;
			meta.os = OperatingSystem.Title;
			meta.executable = path;
			meta.command_line = Environment.CommandLine;
			meta.computer_id = null;
			meta.user_id = null;

			meta.cause = cause;
			meta.lgc = lgc;
			meta.clients = clients;
			meta.most = most;
			meta.mods = mods;
			meta.corrupted = corrupted;

			return meta;
		}
	}
}
