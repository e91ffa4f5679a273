-- The editor's entry script: LuaManager runs it instead of the game when AppConst.IsEditor is set.
AniSystemDriver = {}

function AniSystemDriver.SetupEditor(gameObject)
    AniSystemDriver.gameObject = gameObject
    print("[AniSystemDriver.SetupEditor] gameObject=" .. tostring(gameObject))
end
