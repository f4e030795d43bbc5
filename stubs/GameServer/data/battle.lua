-- Battle rules of the game-server stand-in, not the real server's: plain rules that compute each
-- result from the input that BattleManager sends (p1, p2, wave, event, turn) and answer the JSON
-- string that it reads back (p1, p2, turn, log, winner, callFrom).

function seedSet(seed)
  math.randomseed(tonumber(seed) or 0)
end

local Array = {}

local function array(t)
  return setmetatable(t or {}, Array)
end

local function num(v)
  return tonumber(v) or 0
end

-- A stat is {max, current}; the current value counts.
local function stat(unit, name)
  local s = unit[name]
  if type(s) == "table" then return num(s.current) end
  return num(s)
end

local function isUnit(unit)
  return type(unit) == "table" and type(unit.hp) == "table"
end

local function alive(unit)
  return isUnit(unit) and num(unit.hp.current) > 0
end

local function lastIndex(list)
  local n = 0
  if type(list) ~= "table" then return 0 end
  for k in pairs(list) do
    if type(k) == "number" and k > n then n = k end
  end
  return n
end

local function isArray(t)
  if getmetatable(t) == Array then return true end
  local n = lastIndex(t)
  if n == 0 then return false end
  local count = 0
  for _ in pairs(t) do count = count + 1 end
  return count == n
end

local encode

local function encodeString(s)
  s = string.gsub(s, '[%c"\\]', function(c)
    if c == '"' then return '\\"' end
    if c == "\\" then return "\\\\" end
    if c == "\n" then return "\\n" end
    return string.format("\\u%04x", string.byte(c))
  end)
  return '"' .. s .. '"'
end

encode = function(v)
  local kind = type(v)
  if kind == "nil" then return "null" end
  if kind == "boolean" then return v and "true" or "false" end
  -- Numbers go out as strings, as the client's JSON keeps them: BattleManager turns a JSON
  -- string that holds a whole number back into a Lua number, and a bare JSON number into nil.
  if kind == "number" then
    if v == math.floor(v) then return '"' .. string.format("%d", v) .. '"' end
    return '"' .. string.format("%.14g", v) .. '"'
  end
  if kind == "string" then return encodeString(v) end
  if kind ~= "table" then return "null" end
  local parts = {}
  if isArray(v) then
    for i = 1, lastIndex(v) do parts[#parts + 1] = encode(v[i]) end
    return "[" .. table.concat(parts, ",") .. "]"
  end
  for k, item in pairs(v) do
    parts[#parts + 1] = encodeString(tostring(k)) .. ":" .. encode(item)
  end
  return "{" .. table.concat(parts, ",") .. "}"
end

-- Positions are the client's array indices, from 0.
local function unitAt(side, position)
  if type(side.army) ~= "table" then return nil end
  return side.army[position + 1]
end

local function positions(side)
  local result = {}
  for k = 1, lastIndex(side.army) do
    if alive(side.army[k]) then result[#result + 1] = k - 1 end
  end
  return result
end

local function actionAt(side, position)
  if type(side.action) ~= "table" then return {} end
  return side.action[position + 1] or {}
end

-- The chosen target when it still stands; otherwise the standing foe that draws the most hate,
-- the first of them on a tie.
local function pickTarget(foe, wanted)
  wanted = tonumber(wanted)
  if wanted and alive(unitAt(foe, wanted)) then return wanted end
  local best, bestHate = nil, nil
  for _, position in ipairs(positions(foe)) do
    local hate = stat(unitAt(foe, position), "hate")
    if best == nil or hate > bestHate then best, bestHate = position, hate end
  end
  return best
end

local function gainMp(unit)
  if type(unit.mp) ~= "table" then return end
  local max = num(unit.mp.max)
  if max <= 0 then return end
  unit.mp.current = math.min(max, num(unit.mp.current) + math.ceil(max / 4))
end

-- A hit on the victim at the foe's place: attack against half the victim's defence, times the
-- percent, at least 1; a critical hit does half again, a guarded one half.
local function strike(unit, victim, at, percent, guarded)
  local damage = math.max(1, math.floor((stat(unit, "atk") - math.floor(stat(victim, "def") / 2)) * percent / 100))
  local criticalType = "normal"
  if math.random(100) <= stat(unit, "crt") then
    criticalType = "critical"
    damage = math.floor(damage * 3 / 2)
  end
  if guarded then
    damage = math.max(1, math.floor(damage / 2))
  end
  victim.hp.current = math.max(0, num(victim.hp.current) - damage)
  return { position = at, hit = 1, damage = damage, criticalType = criticalType, advantageType = "normal" }
end

-- The first damage effect (id 1) of the unit's active skill: its percent and its target ("all" or
-- one foe).
local function skillEffect(unit)
  if type(unit.active_skill) ~= "table" then return nil end
  for k = 1, lastIndex(unit.active_skill) do
    local effect = unit.active_skill[k]
    if type(effect) == "table" and num(effect.id) == 1 then return effect end
  end
  return nil
end

-- One side's turn: each standing unit carries out its action on the other side. A skill at full
-- MP strikes with its effect's damage_percent, on its target or on every standing foe.
local function act(sideName, side, foeName, foe, guarding, log)
  for k = 1, lastIndex(side.army) do
    local position = k - 1
    local unit = side.army[k]
    local action = actionAt(side, position)
    if alive(unit) and action.action ~= "defend" then
      local target = pickTarget(foe, action.target)
      if target == nil then return end

      local effect = nil
      if action.action == "skill" and type(unit.mp) == "table" and num(unit.mp.max) > 0
        and num(unit.mp.current) >= num(unit.mp.max) then
        effect = skillEffect(unit)
      end
      local targets = { target }
      local percent = 100
      if effect then
        unit.mp.current = 0
        percent = num(effect.damage_percent)
        if effect.target == "all" then targets = positions(foe) end
      else
        gainMp(unit)
      end

      local hits, fallen = array(), array()
      for _, at in ipairs(targets) do
        local victim = unitAt(foe, at)
        hits[#hits + 1] = strike(unit, victim, at, percent, guarding[foeName .. at])
        if not alive(victim) then fallen[#fallen + 1] = { position = at } end
      end
      log[#log + 1] = { type = effect and "skill" or "attack", player = sideName, position = position, aAction = hits }
      if #fallen > 0 then
        log[#log + 1] = { type = "dead", player = foeName, position = position, aAction = fallen }
      end
      if #positions(foe) == 0 then return end
    end
  end
end

-- Each fallen place of the side takes the next reserve that stands, which leaves the reserve; a
-- place that no reserve takes is left empty, as the client reads a fallen place.
local function bringReserves(sideName, side, log)
  for k = 1, lastIndex(side.army) do
    if isUnit(side.army[k]) and not alive(side.army[k]) then
      side.army[k] = {}
      for r = 1, lastIndex(side.reserve) do
        if alive(side.reserve[r]) then
          side.army[k] = side.reserve[r]
          side.reserve[r] = {}
          log[#log + 1] = { type = "reserve", player = sideName, position = k - 1,
            aAction = array({ { reservePosition = r - 1 } }) }
          break
        end
      end
    end
  end
end

local function result(input, turn, log, winner, callFrom)
  local p2 = input.p2 or {}
  if p2.boss_index == nil then p2.boss_index = -1 end
  return encode({
    p1 = input.p1 or {}, p2 = p2, turn = turn, log = log,
    winner = winner, callFrom = callFrom,
  })
end

-- A new wave: the sides as they stand, nothing played yet.
function initWave(input)
  return result(input, num(input.turn), array(), nil, "init")
end

-- One turn: the player's units act, then the enemy's; a side's fallen places take its reserves,
-- and a side with no standing unit then has lost.
function commence(input)
  local p1, p2 = input.p1 or {}, input.p2 or {}
  local log = array()
  local guarding = {}
  for k = 1, lastIndex(p1.army) do
    if actionAt(p1, k - 1).action == "defend" then guarding["p1" .. (k - 1)] = true end
  end

  local winner = nil
  act("p1", p1, "p2", p2, guarding, log)
  bringReserves("p2", p2, log)
  if #positions(p2) == 0 then
    winner = "p1"
  else
    act("p2", p2, "p1", p1, guarding, log)
    bringReserves("p1", p1, log)
    if #positions(p1) == 0 then winner = "p2" end
  end
  log[#log + 1] = { type = "endTurn", player = "p2" }
  return result(input, num(input.turn) + 1, log, winner, nil)
end
