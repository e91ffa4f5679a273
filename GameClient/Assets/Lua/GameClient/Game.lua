-- The game's entry script: what Driver and LuaManager call once the config step is done.
Game = {}

function Game.Setup(gameObject, font)
    Game.gameObject = gameObject
    Game.font = font
    print("[Game.Setup] gameObject=" .. tostring(gameObject) .. " font=" .. tostring(font))
end

function Game.OnApplicationPause(paused)
    Game.paused = paused
    print("[Game.OnApplicationPause] paused=" .. tostring(paused))
end

function Game.OnApplicationQuit()
    print("[Game.OnApplicationQuit] frames=" .. TimerFrame.frames)
end

-- Driver calls these each frame once the game is set up.
TimerFrame = { frames = 0, lateFrames = 0 }

function TimerFrame.Update()
    TimerFrame.frames = TimerFrame.frames + 1
    if TimerFrame.frames == 1 then
        print("[TimerFrame.Update] first frame")
    end
end

function TimerFrame.LateUpdate()
    TimerFrame.lateFrames = TimerFrame.lateFrames + 1
end
