-- The loader's config step: keeps what LuaManager.CheckVersion hands over, in that order, and
-- reports the step done the way the C# side waits for it.
SystemConfig = {}

function SystemConfig.Setup(driver, confirmBoxPrefab, progressBarPrefab, configSavePath, localCfgFileStr,
        serverCfgFileStr, serverCommonFileStr, localVerXml, langList, state, isIosCheckState, localGlobalFileStr)
    SystemConfig.driver = driver
    SystemConfig.confirmBoxPrefab = confirmBoxPrefab
    SystemConfig.progressBarPrefab = progressBarPrefab
    SystemConfig.configSavePath = configSavePath
    SystemConfig.localCfgFileStr = localCfgFileStr
    SystemConfig.serverCfgFileStr = serverCfgFileStr
    SystemConfig.serverCommonFileStr = serverCommonFileStr
    SystemConfig.localVerXml = localVerXml
    SystemConfig.langList = langList
    SystemConfig.state = state
    SystemConfig.isIosCheckState = isIosCheckState
    SystemConfig.localGlobalFileStr = localGlobalFileStr
    print("[SystemConfig.Setup] configSavePath=" .. tostring(configSavePath)
        .. " localCfg=" .. tostring(localCfgFileStr ~= nil) .. " serverCfg=" .. tostring(serverCfgFileStr ~= nil)
        .. " serverCommon=" .. tostring(serverCommonFileStr ~= nil) .. " localGlobal=" .. tostring(localGlobalFileStr ~= nil))
    GameLoader.Event.CSEventDispatcher.instance:TriggerEvent("Event_SystemConfig_OK", "ok")
end

function SystemConfig.OnApplicationQuit()
    print("[SystemConfig.OnApplicationQuit]")
end
