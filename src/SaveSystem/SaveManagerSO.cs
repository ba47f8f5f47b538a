using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using GarviTec.Core.Events;

namespace GarviTec.Core.SaveSystem
{
    /// <summary>
    /// Gerencia o salvamento e o carregamento de todos os dados registrados do jogo.
    /// </summary>
    [CreateAssetMenu(menuName = "GarviTec/Core/Save System/Save Manager")]
    public class SaveManagerSO : ScriptableObject
    {
        // Chave: string única | Valor: o objeto que precisa ser salvo
        private readonly Dictionary<string, ISaveable> _saveables = new Dictionary<string, ISaveable>();

        [Header("Listening on events")]
        [SerializeField] private VoidEventChannelSO _saveEventChannel;
        [SerializeField] private VoidEventChannelSO _loadEventChannel;

        /// <summary>
        /// Missing channels are skipped, and OnDisable mirrors these checks so each handler is
        /// removed exactly as often as it was added.
        /// </summary>
        private void OnEnable()
        {
            if (_saveEventChannel != null)
                _saveEventChannel.OnEventRaised += SaveAll;

            if (_loadEventChannel != null)
                _loadEventChannel.OnEventRaised += LoadAll;
        }

        private void OnDisable()
        {
            if (_saveEventChannel != null)
                _saveEventChannel.OnEventRaised -= SaveAll;

            if (_loadEventChannel != null)
                _loadEventChannel.OnEventRaised -= LoadAll;
        }

        /// <summary>
        /// Registra um objeto para que ele possa ser salvo e restaurado.
        /// </summary>
        public void RegisterSaveable(ISaveable saveable)
        {
            // The first object registered under a key wins. A later object with the same SaveKey
            // is silently ignored and will not be saved or restored.
            if (!_saveables.ContainsKey(saveable.SaveKey))
            {
                _saveables.Add(saveable.SaveKey, saveable);
            }
        }

        /// <summary>
        /// Remove um objeto do registro (chame isso no OnDisable da cena se o objeto for destruído).
        /// </summary>
        public void UnregisterSaveable(ISaveable saveable)
        {
            // Removal goes by key alone, so this drops whatever object holds that key, even if it
            // is not the instance passed in.
            if (_saveables.ContainsKey(saveable.SaveKey))
            {
                _saveables.Remove(saveable.SaveKey);
            }
        }

        /// <summary>
        /// Takes a Void parameter only so it matches the channel's event signature. It is public,
        /// so it can also be called directly.
        /// </summary>
        public void SaveAll(Void v)
        {
            Dictionary<string, object> gameState = new Dictionary<string, object>();

            // Captura o estado de cada objeto registrado
            foreach (ISaveable saveable in _saveables.Values)
            {
                // Each entry uses the same SaveKey as the registry, so LoadAll can match entries
                // back to objects by key.
                gameState[saveable.SaveKey] = saveable.CaptureState();
            }

            // Serializa o dicionário para JSON e salva no disco
            string json = JsonConvert.SerializeObject(gameState);
            FileManager.WriteToFile("save.json", json);

            Debug.Log("Save completed.");
        }

        private void LoadAll(Void v)
        {
            // Tenta carregar o arquivo do disco
            if (FileManager.LoadFromFile("save.json", out string json))
            {
                // Values come back as generic JSON values, not their original types. Each
                // RestoreState must convert its own data.
                Dictionary<string, object> gameState = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);

                // Entrega os dados para cada objeto correspondente
                foreach (string key in gameState.Keys)
                {
                    // File entries with no registered object are ignored. Registered objects with
                    // no entry in the file are left unchanged.
                    if (_saveables.TryGetValue(key, out ISaveable saveable))
                    {
                        saveable.RestoreState(gameState[key]);
                    }
                }

                Debug.Log("Load completed.");
            }
            else
            {
                Debug.LogWarning("No save file found.");
            }
        }

        /// <summary>
        /// Verifica se existe algum arquivo no slot de save.
        /// </summary>
        public bool HasSavedData()
        {
            // Verifica se o arquivo "save.json" existe
            return FileManager.FileExists("save.json");
        }
    }
}
