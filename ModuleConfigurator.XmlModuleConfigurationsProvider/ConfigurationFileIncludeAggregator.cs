/*
 * Reads a configuration file and returns its text with each <Include>…</Include> element replaced
 * by the whole text of the file it names. The path is resolved against the source file's folder. A
 * missing included file throws. Included text is not scanned for further includes.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
	/// <summary>
	/// Агрегирует данные в что то единое
	/// </summary>
	public class ConfigurationFileIncludeAggregator
	{
		/// <summary>
		/// Аггрегирует файл используюя конструкцию &lt;Include&gt;Текущий каталог\Web.config&lt;/Include&gt;
		/// </summary>
		public static string Aggregate(string sourceConfigPath)
		{
			var sourceText = File.ReadAllText(sourceConfigPath);

			var resultConfigText = sourceText;

			// Matching ignores case and allows whitespace inside the tags, but '.' does not cross
			// line breaks, so each element must sit on one line.
			var includesElements = Regex.Matches(sourceText, @"<\s*Include\s*>.*</\s*Include\s*>", RegexOptions.IgnoreCase);
			var sourceFileInfo = new FileInfo(sourceConfigPath);

			foreach (Match matche in includesElements)
			{
				var startPos = matche.Value.IndexOf(">", StringComparison.Ordinal) + 1;
				var endPos = matche.Value.IndexOf("<", startPos, StringComparison.Ordinal);

				// The path is the trimmed text between the first '>' and the next '<', e.g.
				// "<Include> ..\common.xml </Include>" gives "..\common.xml".
				var includePath = matche.Value.Substring(startPos, endPos - startPos).Trim();
				// GetFullPath folds ".." segments, and an absolute include path replaces the
				// folder under Path.Combine rules.
				var absolutePath = Path.GetFullPath(Path.Combine(sourceFileInfo.DirectoryName ?? throw new InvalidOperationException(), includePath));

				if (File.Exists(absolutePath) == false)
				{
					throw new InvalidOperationException("Ошибка в конструкции <Include>. Не найден файл '" + absolutePath + "'");
				}

				var textInclude = File.ReadAllText(absolutePath);

				resultConfigText = resultConfigText.Replace(matche.Value, textInclude);
			}
			return resultConfigText;
		}
	}
}
