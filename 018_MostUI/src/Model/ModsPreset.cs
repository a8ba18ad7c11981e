/*
 * Holds a mod preset as an observable model: each settable property raises change notification
 * through SetAndNotify, and the properties without JsonIgnore are the ones Newtonsoft.Json writes
 * and reads. A preset built from a list of modifications takes its Mods names from that list and
 * stamps both timestamps with one local time. RestoreModifications rebuilds the grouped view,
 * GroupedMods, from the stored modifications, and ModsCount reads its total. CheckNameErrors sets
 * the name-error flags of imported presets against a list of local names. Equals and GetHashCode
 * compare presets by name, timestamps, public flag and the names of their modifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talritra;
using Talritra.Application.ViewModel;
using Most.Common.Interfaces;
using Most.Game.Model.Raw;
using Most.Modification.Factory.Model;
using Most.UI.Helpers;
using Newtonsoft.Json;

namespace Most.UI.Model;

public class ModsPreset : PropertyChangedBase, IModsPreset
{
    private Guid id;
    private List<string> mods;
    private bool isPublic;
    private bool isAdminCreated;
    private DateTime createdAt;
    private DateTime? updatedAt;
    private List<Game.Model.Raw.Modification> modifications;
    private bool isImported;
    private string name = string.Empty;
    private string description = string.Empty;
    private IGroupsCollection _groupedMods;
    private bool _hasNameError;
    private string _errorMessage;
    private bool _isApplied;
    
    /// <summary>
    /// Leaves every field at its default, except Name and Description, which start as empty
    /// strings; Modifications and Mods stay null until set.
    /// </summary>
    public ModsPreset()
    {
    }

    /// <summary>
    /// Mods is derived from the list just assigned, so the list must be non-null; CreatedAt and
    /// UpdatedAt share one DateTime.Now value, so a new preset starts with equal timestamps.
    /// </summary>
    public ModsPreset(List<Game.Model.Raw.Modification> modifications)
    {
        Modifications = modifications;
        Mods = Modifications.Select(m => m.Name).ToList();
        var now = DateTime.Now;
        CreatedAt = now;
        UpdatedAt = now;
    }

    public Guid Id 
    { 
        get => id; 
        set => SetAndNotify(ref id, value); 
    }

    public string Name
    {
        get => name;
        set => SetAndNotify(ref name, value);
    }

    public string Description
    {
        get => description;
        set => SetAndNotify(ref description, value);
    }

    public List<string> Mods 
    { 
        get => mods; 
        set => SetAndNotify(ref mods, value); 
    }
    
    public bool IsPublic 
    { 
        get => isPublic; 
        set => SetAndNotify(ref isPublic, value); 
    }
    
    public bool IsAdminCreated 
    { 
        get => isAdminCreated; 
        set => SetAndNotify(ref isAdminCreated, value); 
    }
    
    public DateTime CreatedAt 
    { 
        get => createdAt; 
        set => SetAndNotify(ref createdAt, value); 
    }
    
    public DateTime? UpdatedAt 
    { 
        get => updatedAt; 
        set => SetAndNotify(ref updatedAt, value); 
    }

    public List<Game.Model.Raw.Modification> Modifications
    {
        get => modifications;
        set => SetAndNotify(ref modifications, value);
    }

    [JsonIgnore]
    public string FilePath { get; set; }

    public bool IsImported
    {
        get => isImported;
        set => SetAndNotify(ref isImported, value);
    }

    /// <summary>
    /// Reads the total of the grouped view, and is 0 while GroupedMods has not been set.
    /// </summary>
    [JsonIgnore]
    public long ModsCount => GroupedMods?.TotalCount ?? 0;

    [JsonIgnore]
    public IGroupsCollection GroupedMods
    {
        get => _groupedMods;
        set => SetAndNotify(ref _groupedMods, value);
    }

    /// <summary>
    /// Признак ошибки валидации имени пресета (дубликат).
    /// IsImported == true и есть совпадения с локальными именами.
    /// </summary>
    [JsonIgnore]
    public bool HasNameError
    {
        get => _hasNameError;
        set => SetAndNotify(ref _hasNameError, value);
    }

    /// <summary>
    /// Сообщение об ошибке валидации (если есть).
    /// </summary>
    [JsonIgnore]
    public string ErrorMessage
    {
        get => _errorMessage;
        set => SetAndNotify(ref _errorMessage, value);
    }

    /// <summary>
    /// Признак, что пресет уже применён.
    /// </summary>
    [JsonIgnore]
    public bool IsApplied
    {
        get => _isApplied;
        set => SetAndNotify(ref _isApplied, value);
    }
    
    /// <summary>
    /// The copy gets a fresh Id, is reset to private and non-admin, and has both timestamps set to
    /// one UtcNow value. Mods and Modifications are assigned by reference, so the copy and this
    /// preset hold the same list instances, and a change to one list shows in both.
    /// </summary>
    public IModsPreset Copy()
    {
        var now = DateTime.UtcNow;
        return new ModsPreset
        {
            Id = Guid.NewGuid(),
            Name = Name,
            Description = Description,
            Mods = Mods,
            Modifications = Modifications,
            CreatedAt = now,
            UpdatedAt = now,
            IsPublic = false,
            IsAdminCreated = false
        };
    }

    public void RestoreModifications()
    {
        // A null or empty list returns here, leaving GroupedMods and Mods as they were.
        if (Modifications == null || Modifications.Count == 0)
        {
            return;
        }

        // Generate and GetSelectedOnlyModifications turn the stored records into the grouped
        // collection that ModsCount reads; Mods is then rebuilt from the same records, so the name
        // list follows the stored modifications.
        var modifications = Modifications.Generate();
        GroupedMods = modifications.GetSelectedOnlyModifications();
        Mods = Modifications?.Select(m => m.Name).ToList();
    }

    /// <summary>
    /// Проверяет имя пресета на дубликаты.
    /// </summary>
    /// <param name="getNames">Делегат для получения list локальных имен</param>
    public void CheckNameErrors(Func<List<string>> getNames)
    {
        // Проверяем только импортированные пресеты
        if (!IsImported)
        {
            // Presets that are not imported keep their current HasNameError and ErrorMessage.
            return;
        }
        
        var localNames = getNames?.Invoke();
        if (localNames == null || localNames.Count == 0)
        {
            // A null or empty name list also leaves the previous error state in place.
            return;
        }
        
        try
        {
            // Removes one occurrence of this preset's own name from the list the delegate
            // returned, which changes that list, so only a second occurrence counts as a
            // duplicate. Example: local names A, B, A with Name A become B, A, which still
            // contains A, so HasNameError is true; A, B becomes B and the flag is false. The
            // comparison is case-sensitive.
            localNames.Remove(Name);

            HasNameError = localNames.Contains(Name);
            // The message is looked up only when there is an error; otherwise it is cleared to
            // null.
            ErrorMessage = HasNameError ? Resources.Message("Most.Presets.PresetName.Error.Message") : null;

        }
        finally
        {
            // Refresh sits in finally so it still runs if the resource lookup throws.
            Refresh();
        }   
    }
    
    /// <summary>
    /// Two presets are equal when Name matches ignoring case, CreatedAt, UpdatedAt and the public
    /// flag are identical, and their modifications pass IsModificationsEquals; Id, Description,
    /// Mods and the UI-only flags are not compared.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }
        
        if (obj is not ModsPreset preset)
        {
            return false;
        }
        
        if (!preset.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }
        
        if (preset.CreatedAt != CreatedAt)
        {
            return false;
        }
        
        if (preset.UpdatedAt != UpdatedAt)
        {
            return false;
        }
        
        if (preset.isPublic != isPublic)
        {
            return false;
        }

        return IsModificationsEquals(preset.Modifications);
    }
    
    public override int GetHashCode()
    {
        // A null Name or UpdatedAt is replaced by int.MaxValue; Name is hashed ignoring case, as
        // Equals compares it. Because the parts are combined
        // with XOR, their order does not affect the result.
        var baseHash = (Name == null ? int.MaxValue : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name)) ^ 
                       CreatedAt.GetHashCode() ^ 
                       (UpdatedAt?.GetHashCode() ?? int.MaxValue) ^ 
                       isPublic.GetHashCode();
        
        // Each modification's name hash is folded in as IsModificationsEquals folds it, so presets
        // that Equals accepts also hash alike on this part.
        foreach (var modification in Modifications)
        {
            baseHash ^= GetModificationHash(modification);
        }
        
        return baseHash;
    }

    /// <summary>
    /// A stored modification is a plain record without equality of its own, so it counts by its
    /// name: a preset read back from its file and the selection built anew hold other instances of
    /// the same mods, and their files follow the configuration on apply.
    /// </summary>
    private static int GetModificationHash(Game.Model.Raw.Modification modification)
    {
        return modification.Name?.GetHashCode() ?? 0;
    }

    private int GetModificationsHash(IReadOnlyList<Game.Model.Raw.Modification> modifications)
    {
        // An empty or missing list folds to 0.
        int result = 0;
        if (modifications is null)
        {
            return result;
        }
        foreach (var modification in modifications)
        {
            result ^= GetModificationHash(modification);
        }
        return result;
    }  

    /// <summary>
    /// The lists are compared through the XOR of their name hashes, so order does not matter: A, B
    /// and B, A give the same value. A null list and an empty list both fold to 0 and therefore
    /// count as equal.
    /// </summary>
    public bool IsModificationsEquals(List<Game.Model.Raw.Modification>? modifications)
    {
        var hash1 = GetModificationsHash(Modifications);
        var hash2 = GetModificationsHash(modifications);
        
        if (hash1 != hash2)
        {
            return false;
        }
        
        return true;
    }
}
