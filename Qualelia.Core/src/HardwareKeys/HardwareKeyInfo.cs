using System.Collections.Generic;

namespace Qualelia.Core.HardwareKeys;

/// What one connected key is: its short name, its serial number (absent when
/// the key withholds it), and which slots it holds a credential in.
public sealed record HardwareKeyInfo(
    string Name,
    int? Serial,
    IReadOnlyList<int> Slots);
