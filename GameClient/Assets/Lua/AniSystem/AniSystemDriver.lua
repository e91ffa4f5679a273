-- The editor's entry script: LuaManager runs it instead of the game when AppConst.IsEditor is set.
-- Driver calls TimerFrame each frame and Game.OnApplicationQuit on quit in the editor too.
require "GameClient/Game"

AniSystemDriver = {}

function AniSystemDriver.SetupEditor(gameObject)
    AniSystemDriver.gameObject = gameObject
    print("[AniSystemDriver.SetupEditor] gameObject=" .. tostring(gameObject))
end
