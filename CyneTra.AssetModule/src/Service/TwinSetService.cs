using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Service;

/// <summary>
/// Service de façade bâti par-dessus le paquet de modélisation existant.
/// </summary>
public sealed class TwinSetService
{
    private readonly ITwinSetOperations _operations;

    /// <summary>
    /// Construction avec les opérations directes du paquet de modélisation existant.
    /// </summary>
    public TwinSetService() : this(new TwinSetOperations())
    {
    }

    /// <summary>
    /// Constructeur d'injection; assure des essais sans solution hôte.
    /// </summary>
    /// <param name="operations">Opérations de modélisation.</param>
    public TwinSetService(ITwinSetOperations operations)
    {
        // Null operations are rejected here, so every later call can use _operations without a
        // check.
        _operations = operations ?? throw new ArgumentNullException(nameof(operations));
    }

    /// <summary>
    /// Instancie le modèle d'eau du paquet de modélisation en vue des fabrications groupées.
    /// </summary>
    /// <returns>Poignée de modèle.</returns>
    public TwinSetModelHandle GetWaterModel()
    {
        return _operations.GetWaterModel();
    }

    /// <summary>
    /// Instancie le modèle d'égout du paquet de modélisation en vue des fabrications groupées.
    /// </summary>
    /// <returns>Poignée de modèle.</returns>
    public TwinSetModelHandle GetSewerModel()
    {
        return _operations.GetSewerModel();
    }

    /// <summary>
    /// Catalogue de l'eau, dans l'ordre de l'énumération source.
    /// </summary>
    /// <returns>Entrées libellées du nom de type au pluriel, le type des options d'exploitation portant le libellé « Run Options ».</returns>
    public IReadOnlyList<TwinSetCatalogItem<WaterAlternativeType>> GetWaterCatalog()
    {
        List<TwinSetCatalogItem<WaterAlternativeType>> items = [];

        // The loop walks every integer between the two bounds, so it assumes the enumeration has
        // no gaps in that range. An undefined value in between would still be listed, captioned
        // with its number plus "s".
        for (WaterAlternativeType type = WaterAlternativeType.Junction;
             (int)type <= (int)WaterAlternativeType.Demand;
             type++)
        {
            // Every caption except Run is the member name with "s" appended, e.g. Pipe gives
            // "Pipes".
            items.Add(new TwinSetCatalogItem<WaterAlternativeType>(
                type,
                type == WaterAlternativeType.Run ? "Run Options" : $"{type}s"));
        }

        return items;
    }

    /// <summary>
    /// Catalogue de l'égout, dans l'ordre de l'énumération source.
    /// </summary>
    /// <returns>Entrées libellées du nom de type au pluriel, le type des options d'exploitation portant le libellé « Run Options ».</returns>
    public IReadOnlyList<TwinSetCatalogItem<SewerAlternativeType>> GetSewerCatalog()
    {
        List<TwinSetCatalogItem<SewerAlternativeType>> items = [];

        // Same contiguous-range assumption as the water catalog, from Junction to Inflow.
        for (SewerAlternativeType type = SewerAlternativeType.Junction;
             (int)type <= (int)SewerAlternativeType.Inflow;
             type++)
        {
            items.Add(new TwinSetCatalogItem<SewerAlternativeType>(
                type,
                type == SewerAlternativeType.Run ? "Run Options" : $"{type}s"));
        }

        return items;
    }

    /// <summary>
    /// Ensembles nommés de l'eau pour un type donné, fournis tels quels.
    /// </summary>
    /// <param name="type">Type d'actif.</param>
    /// <returns>Noms bruts.</returns>
    public List<string> GetWaterSetNames(WaterAlternativeType type)
    {
        return _operations.GetAlternativeList(isWater: true, (int)type);
    }

    /// <summary>
    /// Ensembles nommés de l'égout pour un type donné, fournis tels quels.
    /// </summary>
    /// <param name="type">Type d'actif.</param>
    /// <returns>Noms bruts.</returns>
    public List<string> GetSewerSetNames(SewerAlternativeType type)
    {
        return _operations.GetAlternativeList(isWater: false, (int)type);
    }

    /// <summary>
    /// Ensembles nommés de l'eau pouvant recevoir une fusion pour un même type, exclusion faite de la source.
    /// </summary>
    /// <param name="type">Type d'actif.</param>
    /// <param name="sourceName">Nom source à exclure de la liste.</param>
    /// <returns>Noms subsistants; nulle pour le type non nommé ou lorsque la liste est nulle.</returns>
    public List<string>? GetWaterMergeTargets(WaterAlternativeType type, string sourceName)
    {
        // Run gives null without querying the list, so callers must treat null both as "no merge
        // targets" and as a null list from the operations.
        return type == WaterAlternativeType.Run
            ? null
            : ExcludeSource(_operations.GetAlternativeList(isWater: true, (int)type), sourceName);
    }

    /// <summary>
    /// Ensembles nommés de l'égout pouvant recevoir une fusion pour un même type, exclusion faite de la source.
    /// </summary>
    /// <param name="type">Type d'actif.</param>
    /// <param name="sourceName">Nom source à exclure de la liste.</param>
    /// <returns>Noms subsistants; nulle pour le type non nommé ou lorsque la liste est nulle.</returns>
    public List<string>? GetSewerMergeTargets(SewerAlternativeType type, string sourceName)
    {
        // Run gives null without querying the list, as it does for water.
        return type == SewerAlternativeType.Run
            ? null
            : ExcludeSource(_operations.GetAlternativeList(isWater: false, (int)type), sourceName);
    }

    /// <summary>
    /// Fabrique un ensemble d'eau depuis le modèle ou depuis la sélection.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="type">Type d'actif.</param>
    /// <param name="name">Nom de l'ensemble.</param>
    /// <param name="fromSelection">Vrai pour la fabrication depuis la sélection; faux pour depuis le modèle.</param>
    /// <param name="getSelection">
    /// Fournisseur tardif des identifiants sélectionnés; invoqué uniquement en fabrication depuis la sélection.
    /// </param>
    /// <param name="onSaved">Appelé après un succès pour le rafraîchissement des affichages.</param>
    /// <returns>Vrai si l'ensemble a été produit.</returns>
    public async Task<bool> CreateWaterAsync(
        TwinSetModelHandle model,
        WaterAlternativeType type,
        string name,
        bool fromSelection,
        Func<Task<List<string>>> getSelection,
        Action onSaved)
    {
        string fileName = _operations.GetAlternativeFile((int)type, name);

        // The selection provider is awaited only when fromSelection is true, after the file name
        // has been resolved.
        List<string>? selection = fromSelection ? await getSelection() : null;

        // The save result is nullable. Null counts as failure, exactly like false.
        bool? saved = fromSelection
            ? _operations.SaveWaterSelection(model, type, selection!, fileName)
            : _operations.SaveWater(model, type, fileName);

        if (saved == true)
        {
            // Views are refreshed before the creation is logged, and neither happens on failure.
            onSaved();
            _operations.LogWaterCreate(name, fromSelection);
        }

        return saved == true;
    }

    /// <summary>
    /// Fabrique un ensemble d'égout depuis le modèle ou depuis la sélection.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="type">Type d'actif.</param>
    /// <param name="name">Nom de l'ensemble.</param>
    /// <param name="fromSelection">Vrai pour la fabrication depuis la sélection; faux pour depuis le modèle.</param>
    /// <param name="getSelection">
    /// Fournisseur tardif des identifiants sélectionnés; invoqué uniquement en fabrication depuis la sélection.
    /// </param>
    /// <param name="onSaved">Appelé après un succès pour le rafraîchissement des affichages.</param>
    /// <returns>Vrai si l'ensemble a été produit.</returns>
    /// <remarks>
    /// Égout. Aucun journal de création.
    /// </remarks>
    public async Task<bool> CreateSewerAsync(
        TwinSetModelHandle model,
        SewerAlternativeType type,
        string name,
        bool fromSelection,
        Func<Task<List<string>>> getSelection,
        Action onSaved)
    {
        string fileName = _operations.GetAlternativeFile((int)type, name);

        List<string>? selection = fromSelection ? await getSelection() : null;

        bool? saved = fromSelection
            ? _operations.SaveSewerSelection(model, type, selection!, fileName)
            : _operations.SaveSewer(model, type, fileName);

        if (saved == true)
        {
            // Views are refreshed on success only, and no creation log is written.
            onSaved();
        }

        return saved == true;
    }

    /// <summary>
    /// Fabrique un ensemble d'eau pour tous les types jusqu'à la simulation de base, depuis le modèle.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="name">Nom de l'ensemble, identique pour chaque type.</param>
    /// <param name="onSaved">Appelé après chaque succès.</param>
    /// <returns>Observation par type.</returns>
    public IReadOnlyList<TwinSetSaveObservation<WaterAlternativeType>> CreateWaterGlobal(
        TwinSetModelHandle model,
        string name,
        Action<WaterAlternativeType> onSaved)
    {
        List<TwinSetSaveObservation<WaterAlternativeType>> observations = [];

        // The bound stops at Run, so Demand gets no set. Every type uses the same name, and a
        // failed type does not stop the remaining ones.
        for (WaterAlternativeType type = WaterAlternativeType.Junction;
             (int)type <= (int)WaterAlternativeType.Run;
             type++)
        {
            string fileName = _operations.GetAlternativeFile((int)type, name);
            // A null save result counts as failure here.
            bool saved = _operations.SaveWater(model, type, fileName) == true;
            observations.Add(new TwinSetSaveObservation<WaterAlternativeType>(type, saved));

            if (saved)
            {
                onSaved(type);
            }
        }

        return observations;
    }

    /// <summary>
    /// Fabrique un ensemble d'égout pour tous les types jusqu'à la simulation de base, depuis le modèle.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="name">Nom de l'ensemble, identique pour chaque type.</param>
    /// <param name="onSaved">Appelé après chaque succès.</param>
    /// <returns>Observation par type.</returns>
    public IReadOnlyList<TwinSetSaveObservation<SewerAlternativeType>> CreateSewerGlobal(
        TwinSetModelHandle model,
        string name,
        Action<SewerAlternativeType> onSaved)
    {
        List<TwinSetSaveObservation<SewerAlternativeType>> observations = [];

        for (SewerAlternativeType type = SewerAlternativeType.Junction;
             (int)type <= (int)SewerAlternativeType.Run;
             type++)
        {
            string fileName = _operations.GetAlternativeFile((int)type, name);
            bool saved = _operations.SaveSewer(model, type, fileName) == true;
            observations.Add(new TwinSetSaveObservation<SewerAlternativeType>(type, saved));

            if (saved)
            {
                onSaved(type);
            }
        }

        return observations;
    }

    /// <summary>
    /// Fabrique un ensemble d'eau depuis une sélection pour chaque type jusqu'à la conduite.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="name">Nom de l'ensemble.</param>
    /// <param name="getSelection">Fournisseur tardif des identifiants pour un type donné.</param>
    /// <param name="onSaved">Appelé après chaque succès.</param>
    /// <returns>Observation par type.</returns>
    public async Task<IReadOnlyList<TwinSetSaveObservation<WaterAlternativeType>>> CreateWaterFromSelectionAsync(
        TwinSetModelHandle model,
        string name,
        Func<WaterAlternativeType, Task<List<string>>> getSelection,
        Action<WaterAlternativeType> onSaved)
    {
        List<TwinSetSaveObservation<WaterAlternativeType>> observations = [];

        // Selections are fetched one type at a time, each awaited just before its own save. Only
        // the asset layers' types, Junction to Pipe, are covered.
        for (WaterAlternativeType type = WaterAlternativeType.Junction;
             (int)type <= (int)WaterAlternativeType.Pipe;
             type++)
        {
            List<string> selection = await getSelection(type);
            string fileName = _operations.GetAlternativeFile((int)type, name);
            bool saved = _operations.SaveWaterSelection(model, type, selection, fileName) == true;
            observations.Add(new TwinSetSaveObservation<WaterAlternativeType>(type, saved));

            if (saved)
            {
                onSaved(type);
            }
        }

        return observations;
    }

    /// <summary>
    /// Fabrique un ensemble d'égout depuis une sélection pour chaque type jusqu'au pluviomètre.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="name">Nom de l'ensemble.</param>
    /// <param name="getSelection">Fournisseur tardif des identifiants pour un type donné.</param>
    /// <param name="onSaved">Appelé après chaque succès.</param>
    /// <returns>Observation par type.</returns>
    /// <remarks>
    /// Aucun journal de création.
    /// </remarks>
    public async Task<IReadOnlyList<TwinSetSaveObservation<SewerAlternativeType>>> CreateSewerFromSelectionAsync(
        TwinSetModelHandle model,
        string name,
        Func<SewerAlternativeType, Task<List<string>>> getSelection,
        Action<SewerAlternativeType> onSaved)
    {
        List<TwinSetSaveObservation<SewerAlternativeType>> observations = [];

        // Only the asset layers' types, Junction to Raingage, are covered, each selection awaited
        // just before its save.
        for (SewerAlternativeType type = SewerAlternativeType.Junction;
             (int)type <= (int)SewerAlternativeType.Raingage;
             type++)
        {
            List<string> selection = await getSelection(type);
            string fileName = _operations.GetAlternativeFile((int)type, name);
            bool saved = _operations.SaveSewerSelection(model, type, selection, fileName) == true;
            observations.Add(new TwinSetSaveObservation<SewerAlternativeType>(type, saved));

            if (saved)
            {
                onSaved(type);
            }
        }

        return observations;
    }

    /// <summary>
    /// Fusionne deux ensembles d'eau.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="type">Type d'actif.</param>
    /// <param name="sourceName">Nom de l'ensemble conservé.</param>
    /// <param name="targetName">Nom de l'ensemble modifié.</param>
    /// <returns>Vrai si la fusion a réussi.</returns>
    public bool MergeWater(TwinSetModelHandle model, WaterAlternativeType type, string sourceName, string targetName)
    {
        string sourceFileName = _operations.GetAlternativeFile((int)type, sourceName);
        string targetFileName = _operations.GetAlternativeFile((int)type, targetName);
        bool merged = _operations.MergeWater(model, type, sourceFileName, targetFileName) == true;
        // The merge is logged whatever its outcome, including a false or null result.
        _operations.LogWaterMerge(sourceName, targetName);
        return merged;
    }

    /// <summary>
    /// Fusionne deux ensembles d'égout.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="type">Type d'actif.</param>
    /// <param name="sourceName">Nom de l'ensemble conservé.</param>
    /// <param name="targetName">Nom de l'ensemble modifié.</param>
    /// <returns>Vrai si la fusion a réussi.</returns>
    /// <remarks>
    /// Égout. Aucun journal de fusion.
    /// </remarks>
    public bool MergeSewer(TwinSetModelHandle model, SewerAlternativeType type, string sourceName, string targetName)
    {
        string sourceFileName = _operations.GetAlternativeFile((int)type, sourceName);
        string targetFileName = _operations.GetAlternativeFile((int)type, targetName);
        // A null merge result is returned as false, and no merge log is written.
        return _operations.MergeSewer(model, type, sourceFileName, targetFileName) == true;
    }

    /// <summary>
    /// Supprime un ensemble nommé et contrôle le retrait du disque.
    /// </summary>
    /// <param name="type">Type d'actif entier.</param>
    /// <param name="name">Nom de l'ensemble.</param>
    /// <returns>Observation consignant la condition préalable, l'invocation, l'existence résiduelle et la panne éventuelle.</returns>
    public TwinSetDeleteObservation Delete(int type, string name)
    {
        string fileName = _operations.GetAlternativeFile(type, name);
        // This first existence check is not guarded, so an exception from it reaches the caller.
        // When the file is absent, nothing is deleted and ExistsAfter is reported false.
        bool existedBefore = _operations.FileExists(fileName);

        if (!existedBefore)
        {
            return new TwinSetDeleteObservation(type, name, fileName, ExistedBefore: false, DeleteInvoked: false, ExistsAfter: false, DeleteException: null);
        }

        Exception? caught = null;
        bool? existsAfter;

        // A failing delete is captured in the observation rather than thrown, so the caller
        // receives one result shape for every outcome.
        try
        {
            _operations.DeleteFile(fileName);
        }
        catch (Exception exception)
        {
            caught = exception;
        }

        // Existence is read again even after a failed delete, so the caller can tell whether the
        // file remains. A failure of this read gives null instead of an exception.
        try
        {
            existsAfter = _operations.FileExists(fileName);
        }
        catch
        {
            existsAfter = null;
        }

        return new TwinSetDeleteObservation(type, name, fileName, existedBefore, DeleteInvoked: true, existsAfter, caught);
    }

    /// <summary>
    /// Clone un ensemble d'eau.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="type">Type d'actif.</param>
    /// <param name="sourceName">Nom de la source.</param>
    /// <param name="targetName">Nom de la cible.</param>
    /// <param name="onSuccess">Appelé après un succès pour le rafraîchissement des affichages.</param>
    /// <returns>Résultat du clonage.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="model"/> nulle.</exception>
    /// <remarks>
    /// Eau. Le journal se cantonne au périmètre de succès, en suite d'une copie écrasante.
    /// </remarks>
    public TwinSetCloneResult CloneWater(
        TwinSetModelHandle model,
        WaterAlternativeType type,
        string sourceName,
        string targetName,
        Action onSuccess)
    {
        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // Refresh runs before the clone log, and both run only once the copy has succeeded.
        return Clone((int)type, sourceName, targetName, () =>
        {
            onSuccess();
            _operations.LogWaterClone(targetName);
        });
    }

    /// <summary>
    /// Clone un ensemble d'égout.
    /// </summary>
    /// <param name="model">Modèle actif.</param>
    /// <param name="type">Type d'actif.</param>
    /// <param name="sourceName">Nom de la source.</param>
    /// <param name="targetName">Nom de la cible.</param>
    /// <param name="onSuccess">Appelé après un succès pour le rafraîchissement des affichages.</param>
    /// <returns>Résultat du clonage.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="model"/> nulle.</exception>
    public TwinSetCloneResult CloneSewer(
        TwinSetModelHandle model,
        SewerAlternativeType type,
        string sourceName,
        string targetName,
        Action onSuccess)
    {
        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // The callback is passed unchanged, so no clone log is written for sewer.
        return Clone((int)type, sourceName, targetName, onSuccess);
    }

    private TwinSetCloneResult Clone(int type, string sourceName, string targetName, Action onSuccess)
    {
        // Names are compared after upper-casing, so "Main" and "MAIN" count as the same set and
        // give SameName before any path is resolved.
        if (string.Equals(sourceName.ToUpper(), targetName.ToUpper(), StringComparison.Ordinal))
        {
            return new TwinSetCloneResult(TwinSetCloneStatus.SameName, Message: null);
        }

        string sourceFileName = _operations.GetAlternativeFile(type, sourceName);

        // A null or empty source path ends the clone before any disk access, with no message.
        if (string.IsNullOrEmpty(sourceFileName))
        {
            return new TwinSetCloneResult(TwinSetCloneStatus.SourcePathEmpty, Message: null);
        }

        // The message carries the resolved path, not the set name.
        if (!_operations.FileExists(sourceFileName))
        {
            return new TwinSetCloneResult(TwinSetCloneStatus.SourceMissing, $"Could not locate file {sourceFileName}");
        }

        string targetFileName = _operations.GetAlternativeFile(type, targetName);

        // The refresh callback and, for water, the clone log run inside this try. An exception
        // from either after the copy has finished is reported as Error with that exception's
        // message, even though the target file was already written.
        try
        {
            // An existing target file is replaced without warning. The name check above is the
            // only guard against copying a set onto itself.
            _operations.CopyFile(sourceFileName, targetFileName, overwrite: true);
            // A null callback is allowed and simply skipped.
            onSuccess?.Invoke();
            return new TwinSetCloneResult(TwinSetCloneStatus.Success, Message: null);
        }
        catch (Exception exception)
        {
            return new TwinSetCloneResult(TwinSetCloneStatus.Error, exception.Message);
        }
    }

    private static List<string>? ExcludeSource(List<string>? names, string sourceName)
    {
        if (names is null)
        {
            return null;
        }

        List<string> result = [];

        foreach (string name in names)
        {
            // This comparison is exact and case-sensitive, unlike the clone name check. Every
            // entry equal to the source is dropped, duplicates included, and an empty list gives
            // an empty list.
            if (name == sourceName)
            {
                continue;
            }

            result.Add(name);
        }

        return result;
    }
}

/// <summary>
/// Entrée de catalogue.
/// </summary>
/// <typeparam name="T">Type de l'énumération source.</typeparam>
/// <param name="Type">Valeur du type d'actif.</param>
/// <param name="Caption">Libellé affiché, le type des options d'exploitation portant le libellé « Run Options ».</param>
public sealed record TwinSetCatalogItem<T>(T Type, string Caption);

/// <summary>
/// Observation d'une action de fabrication groupée.
/// </summary>
/// <typeparam name="T">Type de l'énumération source.</typeparam>
/// <param name="Type">Type traité.</param>
/// <param name="Saved">Succès.</param>
public sealed record TwinSetSaveObservation<T>(T Type, bool Saved);

/// <summary>
/// Résultat d'un clonage.
/// </summary>
/// <param name="Status">État du clonage.</param>
/// <param name="Message">Message associé, nul pour le succès, le nom identique et le chemin source vide.</param>
public sealed record TwinSetCloneResult(TwinSetCloneStatus Status, string? Message);

/// <summary>
/// Observation de la suppression d'un ensemble nommé; l'invocation n'a lieu que si le fichier existait sur le disque.
/// </summary>
/// <param name="Type">Type d'actif.</param>
/// <param name="Name">Nom de l'ensemble.</param>
/// <param name="File">Chemin du fichier supprimé.</param>
/// <param name="ExistedBefore">Vrai lorsque le fichier existait sur le disque avant l'invocation.</param>
/// <param name="DeleteInvoked">Vrai lorsque l'invocation a été expédiée.</param>
/// <param name="ExistsAfter">
/// Existence après l'invocation; faux sans invocation, nul pour une lecture d'existence impossible.
/// </param>
/// <param name="DeleteException">Panne d'invocation; nulle pour une invocation réussie ou absente.</param>
public sealed record TwinSetDeleteObservation(
    int Type,
    string Name,
    string File,
    bool ExistedBefore,
    bool DeleteInvoked,
    bool? ExistsAfter,
    Exception? DeleteException);

/// <summary>
/// Poignée de modèle du paquet de modélisation.
/// </summary>
public sealed class TwinSetModelHandle
{
    public TwinSetModelHandle(object model)
    {
        // A null model is rejected at construction, so Model is never null.
        Model = model ?? throw new ArgumentNullException(nameof(model));
    }

    internal object Model { get; }
}
