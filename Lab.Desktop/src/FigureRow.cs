using Lab.Desktop.Localization;

namespace Lab.Desktop;

/// <summary>One labelled figure, optionally shown emphasised.</summary>
public sealed record FigureRow(string Key, string Label, string Value, bool Strong = false);
