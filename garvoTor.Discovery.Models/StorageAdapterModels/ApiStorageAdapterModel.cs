/*
 * Holds bindable settings for a storage adapter API client: client credentials, source system,
 * version, description and a CheckExisting flag. Each string setter ignores an unchanged value,
 * stores the new one, reruns data-annotation validation for that property into _errors, and then
 * raises PropertyChanged, so error listeners are told before the value change notice. The
 * constructors assign backing fields directly, so no validation runs until a property is set, and
 * HasErrors starts false. CachedToken is a plain auto-property outside both notification and
 * validation.
 */
using garvoTor.Discovery.Validation;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace garvoTor.Discovery.Models.StorageAdapterModels;

public class ApiStorageAdapterModel : ObservableObject, INotifyDataErrorInfo
{
    /// <summary>
    /// Maps a property name to its current messages; a key exists only while that property's last
    /// validation produced results.
    /// </summary>
    private readonly Dictionary<string, List<string>> _errors;
    private string _clientId;
    private string _clientSecret;
    private string _sourceSystemName;
    private string _version;
    private string _description;
    private bool _checkExisting;

    public ApiStorageAdapterModel(string clientId,
                                  string clientSecret,
                                  string sourceSystemName,
                                  string version,
                                  string description,
                                  bool checkExisting = true)
    {
        _errors = new Dictionary<string, List<string>>();
        _clientId = clientId;
        _clientSecret = clientSecret;
        _sourceSystemName = sourceSystemName;
        _version = version;
        _description = description;
        _checkExisting = checkExisting;
    }

    /// <summary>
    /// The optional parameter makes CheckExisting true for this constructor.
    /// </summary>
    public ApiStorageAdapterModel() : this(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) { }

    [RequiredValidation(nameof(ClientId))]
    public string ClientId
    {
        get => _clientId;
        set
        {
            // Strings compare by value here, so setting ClientId to "abc" twice runs validation
            // and notification only the first time.
            if (value == _clientId) return;
            _clientId = value;
            ValidateProperty(value, nameof(ClientId));
            OnPropertyChanged(nameof(ClientId));
        }
    }

    [RequiredValidation(nameof(ClientSecret))]
    public string ClientSecret
    {
        get => _clientSecret;
        set
        {
            if (value == _clientSecret) return;
            _clientSecret = value;
            ValidateProperty(value, nameof(ClientSecret));
            OnPropertyChanged(nameof(ClientSecret));
        }
    }

    [RequiredValidation(nameof(SourceSystemName))]
    public string SourceSystemName
    {
        get => _sourceSystemName;
        set
        {
            if (value == _sourceSystemName) return;
            _sourceSystemName = value;
            ValidateProperty(value, nameof(SourceSystemName));
            OnPropertyChanged(nameof(SourceSystemName));
        }
    }

    public string Version
    {
        get => _version;
        set
        {
            if (value == _version) return;
            _version = value;
            // Version has no validation attribute, so this only clears any entry and raises
            // ErrorsChanged without adding messages.
            ValidateProperty(value, nameof(Version));
            OnPropertyChanged(nameof(Version));
        }
    }

    public string CachedToken { get; set; }

    public string Description
    {
        get => _description;
        set
        {
            if (value == _description) return;
            _description = value;
            ValidateProperty(value, nameof(Description));
            OnPropertyChanged(nameof(Description));
        }
    }

    public bool CheckExisting
    {
        get => _checkExisting;
        set
        {
            // This setter skips validation and raises only PropertyChanged.
            if (value == _checkExisting) return;
            _checkExisting = value;
            OnPropertyChanged(nameof(CheckExisting));
        }
    }

    /// <summary>
    /// This turns true once any property has an entry, even an entry whose list is empty because
    /// every result lacked a message.
    /// </summary>
    public bool HasErrors => _errors.Count > 0;

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public IEnumerable GetErrors(string propertyName)
    {
        // Returns null for a null name or for a property without an entry, so entity-level errors
        // are never reported.
        return propertyName != null && _errors.TryGetValue(propertyName, out List<string> value) ? value : null;
    }

    protected void ValidateProperty(object value, string propertyName)
    {
        // The old entry is removed first, so a value that now passes clears the earlier errors.
        _errors.Remove(propertyName);

        List<ValidationResult> validationResults = new List<ValidationResult>();
        // MemberName must match a public property of this type, or Validator.TryValidateProperty
        // throws ArgumentException; every caller here passes a nameof value.
        ValidationContext validationContext = new ValidationContext(this)
        {
            MemberName = propertyName,
        };

        // The boolean is discarded; the outcome is read from the count of validationResults.
        _ = Validator.TryValidateProperty(value, validationContext, validationResults);

        if (validationResults.Count > 0)
        {
            _errors[propertyName] = new List<string>();

            foreach (ValidationResult validationResult in validationResults)
            {
                if (validationResult.ErrorMessage != null)
                {
                    _errors[propertyName].Add(validationResult.ErrorMessage);
                }
            }
        }

        // This is raised after every validation, passing or failing.
        OnErrorsChanged(propertyName);
    }

    protected void OnErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    protected void ClearAllErrors()
    {
        // Keys are copied first, so the loop walks a fixed snapshot while entries are removed; one
        // ErrorsChanged is raised per cleared property.
        List<string> errorKeys = _errors.Keys.ToList();

        foreach (string propertyName in errorKeys)
        {
            _ = _errors.Remove(propertyName);
            OnErrorsChanged(propertyName);
        }
    }
}
