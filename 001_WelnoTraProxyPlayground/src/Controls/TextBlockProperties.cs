/*
 * Attached string property that renders a domain name into a TextBlock as styled runs. On each
 * change, the text is left-padded so its second-to-last dot lands at a fixed column, then split on
 * dots. The second-to-last label is drawn extra bold, the last label gray and bold, and the rest
 * gray.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WelnoTra.ProxyPlayground.Controls;

public static class TextBlockProperties
{
    public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached(
	    name: "FormattedText",
	    propertyType: typeof(string),
	    ownerType: typeof(TextBlockProperties),
	    defaultMetadata: new PropertyMetadata(string.Empty, OnFormattedTextChanged));

	public static void SetFormattedText(DependencyObject textBlock, string value)
    {
	    textBlock.SetValue(FormattedTextProperty, value);
    }

    public static string? GetFormattedText(DependencyObject textBlock)
    {
	    return (string?) textBlock.GetValue(FormattedTextProperty);
    }

	/// <summary>
	/// This is 24 spaces, and its length sets the column (index 24) where AlignDomainExtension
	/// places the second-to-last dot.
	/// </summary>
	private static string Padding = "                        ";
    private static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
	    if (d is not TextBlock textBlock)
		    return;

	    var text = e.NewValue as string;
	    // Null or empty values return before Inlines.Clear, so the previously shown runs stay in
	    // place.
	    if (string.IsNullOrEmpty(text))
		    return;

	    text = AlignDomainExtension(text);

		textBlock.Inlines.Clear();

        // The padding spaces belong to the first label, so they render inside a gray run. A name
        // with no dots is a single label and gets the last-label style.
        string[] labels = text.Split('.');
	    for (int i = 0; i < labels.Length; ++i)
	    {
		    if (i > 0)
		    {
			    // add .
			    textBlock.Inlines.Add(new Run("."));
		    }

		    if (i == labels.Length - 2)
		    {
				// bold main part of domain
				textBlock.Inlines.Add(new Run(labels[i]) { FontWeight = FontWeights.ExtraBold });
		    }
		    else if (i == labels.Length - 1)
		    {
			    textBlock.Inlines.Add(new Run(labels[i]) { Foreground = Brushes.DarkGray, FontWeight = FontWeights.ExtraBold });
		    }
		    else
		    {
			    textBlock.Inlines.Add(new Run(labels[i]) { Foreground = Brushes.DarkGray });
		    }
	    }
    }

    /// <summary>
    /// Pads the text after the last dot out to five characters. For example, 'a.de' gets three
    /// trailing spaces, while extensions of five or more characters are left unchanged.
    /// </summary>
    private static string AlignDomainExtensionRight(string domain)
    {
	    if (string.IsNullOrEmpty(domain))
		    return domain;

	    var extension = domain.Split('.', StringSplitOptions.TrimEntries).Last();

	    switch (extension.Length)
	    {
		    case 1:
			    return domain + "    ";
		    case 2:
			    return domain + "   ";
		    case 3:
			    return domain + "  ";
		    case 4:
			    return domain + " ";
	    }

	    return domain;
    }

    private static string AlignDomainExtension(string domain)
    {
	    static int GetSecondToLastIndexOfDot(string s)
	    {
		    bool foundLast = false;

		    for (int i = s.Length - 1; i >= 0; i--)
		    {
			    if (s[i] == '.')
			    {
				    if (foundLast)
				    {
					    return i;
				    }

				    foundLast = true;
			    }
		    }

		    return -1; // Not found
	    }

        if (string.IsNullOrEmpty(domain))
	        return domain;

        int index = GetSecondToLastIndexOfDot(domain);
        if (index == -1)
        {
            domain = Padding + " " + domain;
        }
        else if (index >= 0 && index < Padding.Length)
        {
            domain = Padding[..(Padding.Length - index)] + domain;
        }

        return domain;
    }
}
